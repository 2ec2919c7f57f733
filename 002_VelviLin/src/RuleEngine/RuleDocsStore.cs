using System;
using System.Collections.Generic;
using System.Xml.Linq;

namespace RuleEngine;

/// <summary>
/// Seturile de reguli primite de la server, dupa nume (null = setul nu s-a putut citi). Le
/// completeaza incarcarea datelor de la server; pana atunci lista e goala.
/// </summary>
public sealed class RuleDocsStore
{
    public static RuleDocsStore Instance { get; } = new();

    public IReadOnlyDictionary<string, XDocument?> ruleDocs { get; set; } =
        new Dictionary<string, XDocument?>(StringComparer.OrdinalIgnoreCase);
}
