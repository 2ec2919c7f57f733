namespace VelviLin.Helpers
{
    /// <summary>
    /// Progres raportat pe loc, pe firul care raportează (Progress&lt;T&gt; l-ar trimite pe contextul
    /// în care a fost creat).
    /// </summary>
    public sealed class ProgresDirect<T> : IProgress<T>
    {
        private readonly Action<T> _actiune;

        public ProgresDirect(Action<T> actiune) => _actiune = actiune;

        public void Report(T value) => _actiune(value);
    }
}
