namespace VelviLin.Core.CgxmlEditor
{
    using VelviLin.Core.CgxmlEditor.Nomenclatoare;

    /// <summary>
    /// Listele adresei dintr-un instantaneu: județele, UAT-urile unui județ (toate, când județul nu e
    /// ales) și localitățile unui UAT.
    /// </summary>
    public sealed class FiltruNomenclatoare
    {
        private readonly InstantaneuNomenclatoare _n;

        private FiltruNomenclatoare(InstantaneuNomenclatoare n) => _n = n;

        public static FiltruNomenclatoare Din(InstantaneuNomenclatoare n) => new(n);

        public ListaCoduri Judete => new("Judete", _n.Judete.Select(j => KeyValuePair.Create(j.Id, j.Nume)));

        public ListaCoduri UatDinJudet(string judetId) => new("Uat",
            (judetId == null ? _n.Judete.SelectMany(j => _n.UaturiDin(j.Id)) : _n.UaturiDin(judetId))
                .Select(u => KeyValuePair.Create(u.Sirsup, u.Nume)));

        public ListaCoduri LocalitatiDinUat(string sirsup) => new("Localitati",
            _n.LocalitatiDin(sirsup).Select(l => KeyValuePair.Create(l.Id, l.Nume)));
    }
}

namespace VelviLin.Core.CgxmlEditor.Nomenclatoare
{
    /// <summary>Numele listelor pe care le cer câmpurile editorului, din <see cref="Liste"/>.</summary>
    public static class Grupuri
    {
        public const string Folosinte = Liste.Folosinta;
        public const string TipuriZona = Liste.TipZona;
        public const string TipuriCaiAcces = Liste.TipArtera;
    }
}
