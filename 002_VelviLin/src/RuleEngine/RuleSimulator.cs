/*
 * Holds a rule simulation's output: messages tied to rule nodes, before-and-after field changes,
 * and notes, all gathered in one result object.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace RuleEngine;

public sealed record MesajSimulare(
    string Text,
    string Severitate,
    string Set,
    NodRegula Nod,
    NodRegula Regula,
    XElement Sursa = null,
    object Context = null);

public sealed record SchimbareSimulare(
    string Grup,
    string Camp,
    string Inainte,
    string Dupa,
    PresetManager.TipSchimbare Tip,
    string Membru = null,
    object Obiect = null);

public sealed class RezultatSimulare
{
    /// <summary>
    /// These lists have no setter but stay mutable, so callers fill them by adding items.
    /// </summary>
    public List<MesajSimulare> Mesaje { get; } = new();
    public List<SchimbareSimulare> Schimbari { get; } = new();
    public List<string> Note { get; } = new();
}
