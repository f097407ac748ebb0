/*
 * Contract handed to conversion code for its current task. It exposes the application, worker and
 * arguments, lets the code report completion, steps or a needed restart, and manages temporary
 * files.
 */
using System.Collections.Generic;
using PrivaVia.Pdf.Common.Configuration;
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Common
{
	public interface IPdfConversionContext
    {
	    PdfApplication Application { get; }

		ISlaveInfo SlaveInfo { get; }

	    PdfConverterArguments ConverterArguments { get; }

        void TaskCompleted(object result);

        void RestartRequired();

        void StepCompleted();

        void AddFileForDeletion(string path);

        void CancelFilesForDeletion(IEnumerable<string> files);

        void DeleteFiles();

        string CreateResourceFile(string suggestedFileName);
    }
}
