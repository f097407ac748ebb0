/*
 * Internal contract of two boolean checks: a user role, and report data against template file
 * bytes.
 */
using CPort.Domain;

namespace CPort.ReportData.Validators
{
    internal interface IReportingValidator
    {
        bool UserIsCPortAdmin();

        bool ReportDataWorksWithTemplate(ReportDataDTO reportData, byte[] fileBytes);
    }
}
