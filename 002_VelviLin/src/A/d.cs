namespace A
{
    internal static class d
    {
        /// <summary>
        /// Id-ul imobilului din numele unui PDF: cifrele de la începutul numelui ("123.pdf",
        /// "123_CF.pdf" dau 123); null când numele nu începe cu un număr.
        /// </summary>
        internal static int? a(string fisier)
        {
            string nume = System.IO.Path.GetFileNameWithoutExtension(fisier ?? "").Trim();
            string cifre = new string(nume.TakeWhile(char.IsAsciiDigit).ToArray());
            return int.TryParse(cifre, System.Globalization.NumberStyles.None, System.Globalization.CultureInfo.InvariantCulture, out int id) ? id : null;
        }
    }
}
