using System.Runtime.CompilerServices;

// The worker program uses the pipe protocol's internal commands (CommHelper and its messages).
[assembly: InternalsVisibleTo("PrivaVia.Pdf.Slave")]
