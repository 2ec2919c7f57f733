/*
 * Collects what a save produced: whether the land is left without ownership, the registrations
 * added and deleted, and the simulation messages.
 */
using System.Collections.Generic;

namespace PresetManager;

public sealed class EfecteSalvare
{
  public bool TerenFaraProprietate { get; init; }

  /// <summary>
  /// Comparate după referință.
  /// </summary>
  public HashSet<DxfClasses.Registration> Adaugate { get; } = new(ReferenceEqualityComparer.Instance);
  public List<DxfClasses.Registration> Sterse { get; } = [];
  public List<RuleEngine.MesajSimulare> Mesaje { get; } = [];
}
