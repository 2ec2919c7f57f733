namespace RuleEngine;

        /// <summary>Un câmp care poate fi folosit într-o expresie, la o anumită cale.</summary>
        public sealed class CampModel
        {
            /// <summary>Numele tehnic în cale (sensibil la majuscule) – ex. „Amount".</summary>
            public required string Nume { get; init; }

            /// <summary>Tipul nativ .NET al valorii.</summary>
            public required Type Tip { get; init; }

            /// <summary>Eticheta afișată – ex. „Suma".</summary>
            public required string Eticheta { get; init; }

            /// <summary>Descriere mai lungă (tooltip) sau null.</summary>
            public string? Descriere { get; init; }

            /// <summary>True dacă se poate scrie (este proprietate publică, nu computată).</summary>
            public bool Modificabil { get; init; }

            /// <summary>True dacă este un câmp tehnic/intern (ex. Id).</summary>
            public bool Tehnic { get; init; }

            /// <summary>Gruparea logică a valorii (Text/Numar/Data/Bool/Enum/Colectie/Element/Alta).</summary>
            public TipValoareCamp TipValoare { get; init; }

            /// <summary>Tipul elementelor, dacă valoarea este o colecție (altfel null).</summary>
            public Type? TipElement { get; init; }
        }
