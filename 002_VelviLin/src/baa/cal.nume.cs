// Celelalte nume sub care codul cheamă tabelul de șiruri cal: toate duc la același tabel.
global using cal = baa.cal;
global using papr = baa.cal;

namespace Resources {
    internal class ApiStrings : baa.cal { }
}

namespace metode {
    internal static class metoda {
        internal class F : baa.cal { }
    }
}
