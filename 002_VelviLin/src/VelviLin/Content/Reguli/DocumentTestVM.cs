namespace VelviLin.Content.Reguli
{
	/// <summary>
	/// Un document al testului.
	///
	/// <c>ToString</c> întoarce textul, ca să se vadă acesta în liste, nu identificatorul.
	/// </summary>
	public sealed record DocumentTestVM(int Id, string Text)
	{
		public override string ToString()
		{
			// A null Text shows as empty in lists; Id stays part of record equality.
			return Text;
		}
	}
}
