/*
 * Runs XML rule sets against a document, by default on a clone, and reports both what the rules
 * said and which field values they changed. Ruleaza snapshots the readable field values of the
 * document, land, parcels, buildings, registrations and their persons. It then executes each set
 * with a fresh RuleEngineCompiled on that same document while capturing notes and message-bar
 * output. Finally it snapshots again and diffs the two states. The registration key dictionary is
 * shared by both snapshots, so each Registration object keeps its key even if the list is
 * reordered.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Windows.Media;
using System.Xml.Linq;
using DocumentManager;
using DxfClasses;
using VelviLin.Helpers;
using PresetManager;

namespace RuleEngine;

public static class SimulareReguli
{
	public static RezultatSimulare Ruleaza(CGXmlDoc doc, IEnumerable<(string Titlu, XDocument Sursa)> seturi)
	{
		// Defaulting to a copy leaves the caller's document untouched.
		return Ruleaza(doc, seturi, copiaza: true);
	}

	public static RezultatSimulare Ruleaza(CGXmlDoc doc, IEnumerable<(string Titlu, XDocument Sursa)> seturi, bool copiaza)
	{
		RezultatSimulare rezultat = new RezultatSimulare();
		// With copiaza false the rules modify the caller's document directly.
		CGXmlDoc doc2 = (copiaza ? PresetReader.CloneazaDocument(doc) : doc);
		// Keyed by object identity, so keys given in the first snapshot are found again in the
		// second regardless of any Equals override.
		Dictionary<Registration, string> registrationPrefixes = new Dictionary<Registration, string>(ReferenceEqualityComparer.Instance);
		StareDocument stareDocument = Capteaza(doc2, registrationPrefixes);
		List<(string Text, Brush Culoare)> list = new List<(string, Brush)>();
		using (RuleHelpers.CapturaMesaje(rezultat.Note))
		{
			using (MessageManager.Captureaza(list))
			{
				foreach (var (text, document) in seturi)
				{
					// Every set gets a new engine but the same doc2, so later sets see changes
					// made by earlier ones.
					RuleEngineCompiled ruleEngineCompiled = new RuleEngineCompiled(doc2)
					{
						TrimiteInBaraDeMesaje = false
					};
					ruleEngineCompiled.ExecuteRulesFromXDocument(document);
					foreach (MesajRegula mesaj in ruleEngineCompiled.Rezultate)
					{
						rezultat.Mesaje.Add(new MesajSimulare(mesaj.Text, mesaj.Severitate, text, NodulProprietar(mesaj.Sursa), NodulCuDescriere(mesaj.Sursa), mesaj.Sursa, mesaj.Context));
					}
				}
			}
		}
		// Only the text of captured message-bar output is kept. Blank lines and texts already in
		// Note are skipped.
		foreach (var (mesaj, _) in list)
		{
			if (!string.IsNullOrWhiteSpace(mesaj) && !rezultat.Note.Contains(mesaj))
			{
				rezultat.Note.Add(mesaj);
			}
		}
		// The second snapshot is taken only after both captures are disposed and every set has
		// run.
		rezultat.Schimbari.AddRange(CompareazaStari(stareDocument, Capteaza(doc2, registrationPrefixes)));
		return rezultat;
	}

	/// <summary>
	/// Returns the nearest annotated element, starting at sursa itself and walking up through its
	/// ancestors. Returns null when sursa is null or nothing is annotated.
	/// </summary>
	private static NodRegula? NodulProprietar(XElement? sursa)
	{
		for (XElement? xElement = sursa; xElement != null; xElement = xElement.Parent)
		{
			NodRegula? nodRegula = xElement.Annotation<NodRegula>();
			if (nodRegula != null)
			{
				return nodRegula;
			}
		}
		return null;
	}

	/// <summary>
	/// Returns the nearest annotated ancestor-or-self with a non-blank Descriere. Otherwise it
	/// returns the outermost annotated one, since result is overwritten while walking up: if the
	/// source and its parent are both annotated without descriptions, the parent wins.
	/// </summary>
	private static NodRegula? NodulCuDescriere(XElement? sursa)
	{
		NodRegula? result = null;
		for (XElement? xElement = sursa; xElement != null; xElement = xElement.Parent)
		{
			NodRegula? nodRegula = xElement.Annotation<NodRegula>();
			if (nodRegula != null)
			{
				if (!string.IsNullOrWhiteSpace(nodRegula.Descriere))
				{
					return nodRegula;
				}
				result = nodRegula;
			}
		}
		return result;
	}

	private static StareDocument Capteaza(CGXmlDoc doc, Dictionary<Registration, string> registrationPrefixes)
	{
		StareDocument stareDocument = new StareDocument();
		AdaugaCampuri(stareDocument, "Document", "Document", string.Empty, doc, typeof(CGXmlDoc));
		AdaugaCampuri(stareDocument, "Teren", "Teren", string.Empty, doc.land, typeof(Land));
		AdaugaCampuri(stareDocument, "Teren", "Teren", "Adresă / ", doc.land?.address, typeof(Address));
		// The key uses the zero-based index and the label the one-based one: the third parcel is
		// Parcel#2 shown as Parcel#3. No entity entries are added for parcels or buildings, so
		// only their field changes can be reported.
		for (int i = 0; i < (doc.parcels?.Count ?? 0); i++)
		{
			string entitate = $"Parcel#{i}";
			string grup = $"Parcel#{i + 1}";
			AdaugaCampuri(stareDocument, entitate, grup, string.Empty, doc.parcels[i], typeof(Parcel));
		}
		for (int j = 0; j < (doc.buildings?.Count ?? 0); j++)
		{
			Building building = doc.buildings[j];
			string entitate = $"Building#{j}";
			// The key stays positional, while the displayed group uses buildNo.
			string grup = $"Building#{building.buildNo}";
			AdaugaCampuri(stareDocument, entitate, grup, string.Empty, building, typeof(Building));
		}
		for (int k = 0; k < (doc.registrations?.Count ?? 0); k++)
		{
			Registration registration = doc.registrations[k];
			if (registration == null)
			{
				continue;
			}
			if (!registrationPrefixes.TryGetValue(registration, out var cheie))
			{
				// A new key is numbered by the count before insertion: first Registration#0, then
				// Registration#1. A registration added by the rules gets an unseen key and shows
				// up as an added entity.
				cheie = (registrationPrefixes[registration] = $"Registration#{registrationPrefixes.Count}");
			}
			string grupCarte = $"Cartea {k + 1}";
			// Trimming strips separators left by empty values: with both types null, ",  Nr. Carte
			// 5" becomes "Nr. Carte 5".
			string rezumat = $"{registration.RegistrationType}, {registration.RightType} Nr. Carte {registration.deed?.DeedNumber}".Trim(' ', ',');
			stareDocument.Entitati.Add(new SimulareEntitate(cheie, grupCarte, rezumat));
			AdaugaCampuri(stareDocument, cheie, grupCarte, string.Empty, registration, typeof(Registration));
			AdaugaCampuri(stareDocument, cheie, grupCarte, "Act / ", registration.deed, typeof(Deed));
			// A null list counts as empty and null links are skipped, e.g. "Parcel#3, Building#7"
			// for type and reffrId pairs.
			stareDocument.Campuri.Add(new SimulareCamp(cheie, grupCarte, "Elementele cărții funciare", string.Join(", ", from r in registration.registrationXEntities ?? new List<RegistrationXEntity>()
				where r != null
				select $"{r.type}#{r.reffrId}"), nameof(Registration.registrationXEntities), registration));
			for (int l = 0; l < (registration.Persons?.Count ?? 0); l++)
			{
				Person person = registration.Persons[l];
				if (person == null)
				{
					continue;
				}
				// Person keys extend the registration key with the person's index, so removing a
				// person shifts the keys of those after it.
				string grupPersoana = $"{grupCarte} / Persoana {l + 1}";
				stareDocument.Entitati.Add(new SimulareEntitate($"{cheie}#{l}", grupPersoana, $"{person.LastName} {person.FirstName}, {person.IdCode}".Trim(' ', ',')));
				string cheiePersoana = cheie + $"#{l}";
				AdaugaCampuri(stareDocument, cheiePersoana, grupPersoana, string.Empty, person, typeof(Person));
				AdaugaCampuri(stareDocument, cheiePersoana, grupPersoana, "Adresă / ", person.Address, typeof(Address));
			}
		}
		return stareDocument;
	}

	/// <summary>
	/// Only non-technical fields whose TipValoare is at or below Bool in enum order are captured. A
	/// null object adds nothing.
	/// </summary>
	private static void AdaugaCampuri(StareDocument stare, string entitate, string grup, string eticheta, object? obiect, Type tip)
	{
		if (obiect == null)
		{
			return;
		}
		foreach (CampModel item in CatalogReguli.Campuri(tip))
		{
			if (!item.Tehnic && item.TipValoare <= TipValoareCamp.Bool)
			{
				object? obj;
				try
				{
					// A property wins over a field of the same name. If neither exists the value
					// is empty, and reflection exceptions skip the field.
					MemberInfo? memberInfo = (MemberInfo?)tip.GetProperty(item.Nume) ?? tip.GetField(item.Nume);
					PropertyInfo? propertyInfo = memberInfo as PropertyInfo;
					if (propertyInfo != null)
					{
						obj = propertyInfo.GetValue(obiect);
					}
					else
					{
						FieldInfo? fieldInfo = memberInfo as FieldInfo;
						obj = ((fieldInfo == null) ? null : fieldInfo.GetValue(obiect));
					}
				}
				catch (Exception)
				{
					continue;
				}
				// Booleans become "Da"/"Nu", and formattable values use the invariant culture so
				// both snapshots format identically. Null becomes an empty string.
				string valoare = ((obj == null) ? string.Empty : ((!(obj is bool flag)) ? ((obj is IFormattable formattable) ? formattable.ToString(null, CultureInfo.InvariantCulture) : (obj.ToString() ?? string.Empty)) : (flag ? "Da" : "Nu")));
				stare.Campuri.Add(new SimulareCamp(entitate, grup, eticheta + item.Eticheta, valoare, item.Nume, obiect));
			}
		}
	}

	private static IEnumerable<SchimbareSimulare> CompareazaStari(StareDocument inainte, StareDocument dupa)
	{
		Dictionary<string, SimulareEntitate> entitatiInainte = inainte.Entitati.ToDictionary((SimulareEntitate e) => e.Cheie);
		Dictionary<string, SimulareEntitate> entitatiDupa = dupa.Entitati.ToDictionary((SimulareEntitate e) => e.Cheie);
		// Added entities are yielded first, then removed ones, then field changes.
		foreach (SimulareEntitate item in dupa.Entitati.Where((SimulareEntitate e) => !entitatiInainte.ContainsKey(e.Cheie)))
		{
			yield return new SchimbareSimulare(item.Grup, "Entitate adăugată", string.Empty, item.Rezumat, TipSchimbare.Adaugat, null, null);
		}
		foreach (SimulareEntitate item2 in inainte.Entitati.Where((SimulareEntitate e) => !entitatiDupa.ContainsKey(e.Cheie)))
		{
			yield return new SchimbareSimulare(item2.Grup, "Entitate eliminată", item2.Rezumat, string.Empty, TipSchimbare.Eliminat, null, null);
		}
		// For a repeated entity and label pair only the first captured field is compared.
		Dictionary<(string Entitate, string Camp), SimulareCamp> campuriInainte = inainte.Campuri.GroupBy((SimulareCamp c) => (c.Entitate, c.Camp)).ToDictionary((IGrouping<(string, string), SimulareCamp> g) => g.Key, (IGrouping<(string, string), SimulareCamp> g) => g.First());
		foreach (SimulareCamp campDupa in dupa.Campuri)
		{
			// Only fields present in both snapshots are compared, using ordinal comparison. Fields
			// of entities that exist only afterwards are not listed one by one.
			if (campuriInainte.TryGetValue((campDupa.Entitate, campDupa.Camp), out var campInainte) && !string.Equals(campInainte.Valoare, campDupa.Valoare, StringComparison.Ordinal))
			{
				// The kind follows from emptiness: "" to "5" is Adaugat, "5" to "" is Eliminat,
				// "4" to "5" is Modificat.
				yield return new SchimbareSimulare(campInainte.Grup, campDupa.Camp, campInainte.Valoare, campDupa.Valoare, (campInainte.Valoare.Length == 0) ? TipSchimbare.Adaugat : ((campDupa.Valoare.Length == 0) ? TipSchimbare.Eliminat : TipSchimbare.Modificat), campDupa.Membru, campDupa.Obiect);
			}
		}
	}

	/// <summary>
	/// Membru and Obiect tie a change back to the member name and the live object it was read from.
	/// </summary>
	private sealed record SimulareCamp(string Entitate, string Grup, string Camp, string Valoare, string Membru, object Obiect);

	private sealed record SimulareEntitate(string Cheie, string Grup, string Rezumat);

	private sealed class StareDocument
	{
		public List<SimulareCamp> Campuri { get; } = new List<SimulareCamp>();

		public List<SimulareEntitate> Entitati { get; } = new List<SimulareEntitate>();
	}
}
