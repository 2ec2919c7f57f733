using System;

namespace RuleEngine
{
    /// <summary>
    /// Defineste o funcție disponibilă in engine-ul de evaluare a regulilor.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    public sealed class FunctieRegulaAttribute : Attribute
    {
        /// <summary>
        /// Defaults to an empty array rather than null, so code reading the parameter list can
        /// enumerate it without a null check when the attribute omits Parametri.
        /// </summary>
        public string[] Parametri { get; set; } = Array.Empty<string>();

        /// <summary>
        /// Title and description come only through the constructor and have no setters, so every
        /// tagged method must supply both.
        /// </summary>
        public FunctieRegulaAttribute(string titlu, string descriere)
        {
            Titlu = titlu;
            Descriere = descriere;
        }

        // Titlu și Descriere sunt obligatorii (ctor)
        public string Titlu { get; }
        public string Descriere { get; }

        /// <summary>Grupul în care apare funcția în Help.</summary>    
        public CategorieFunctie Categorie { get; set; }

        /// <summary>
        /// Șablonul de inserat la poziția curentă a cursorului din editor
        /// (ex: "min ( , )").
        /// </summary>
        public string? Sablon { get; set; }

        /// <summary>
        /// Exemplu de utilizare afișat în Help-ul funcției.
        /// <code>Ex: min ( [DistToABCD], 10 )</code>
        /// </summary>
        public string? Exemplu { get; set; }

        /// <summary>
        /// Dacă true, dublu-click pe funcția din Help deschide fereastra completă
        /// (ex: fereastra Stringuri) în loc să insereze direct textul în editor.
        /// </summary>
        public bool DeschideFereastra { get; set; }

        /// <summary>
        /// Settable by name in the attribute usage; defaults to false when omitted.
        /// </summary>
        public bool Ascunsa { get; set; }
    }
}
