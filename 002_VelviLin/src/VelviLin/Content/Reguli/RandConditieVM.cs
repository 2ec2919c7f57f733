using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// Un rând al condițiilor din <c>DACĂ</c>.
	///
	/// Înfășoară un <see cref="RandConditie"/> și spune ce fel de rând este.
	/// </summary>
	public sealed class RandConditieVM : ModelVizual
	{
		public RandConditieVM(RandConditie rand)
		{
			Rand = rand;
		}

		public RandConditie Rand { get; }

		public TipRandConditie Tip {
			get => Rand.Tip;
			set {
				if (Rand.Tip == value)
					return;
				// The wrapped row is changed in place, then the three kind flags are announced
				// since each reads Rand.Tip.
				Rand.Tip = value;
				Anunta(nameof(Tip));
				Anunta(nameof(EsteCamp));
				Anunta(nameof(EsteVerificare));
				Anunta(nameof(EsteExpresie));
			}
		}

		public bool EsteCamp => Rand.Tip == TipRandConditie.Camp;

		public bool EsteVerificare => Rand.Tip == TipRandConditie.Verificare;

		public bool EsteExpresie => Rand.Tip == TipRandConditie.Expresie;
	}
}
