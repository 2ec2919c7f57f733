// The ACadSharp stand-in reads drawings older than R13 through this reader.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("ACadSharp")]
