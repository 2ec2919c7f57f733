using RuleEngine;

namespace VelviLin.Content.Reguli
{
	/// <summary>O colecție din lista blocului <c>PENTRU-FIECARE</c>: calea ei și textul afișat.</summary>
	public sealed class ColectieVM
	{
		public ColectieVM(OptiuneColectie optiune) : this(optiune.Cale, optiune.Eticheta) { }

		public ColectieVM(string cale, string text)
		{
			Cale = cale;
			Text = text;
		}

		public string Cale { get; }

		public string Text { get; }

		public override string ToString() => Text;
	}
}
