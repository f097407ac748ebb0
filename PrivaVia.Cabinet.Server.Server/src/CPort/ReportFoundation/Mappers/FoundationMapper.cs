/*
 * Copies a foundation definition into a DTO, attaching the standard operators for the current
 * language and filling missing limits from application settings.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Mappers
{
    using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Handlers;
    using global::CPort.Domain.Foundation;

    /// <summary>
    /// Class for mapping a <see cref="FoundationDefinition"/> type to a <see cref="FoundationDTO"/>.
    /// </summary>
    internal class FoundationMapper
    {
        /// <summary>
        /// A null MaxRows or TimeoutSeconds takes the configured default, while any value set in
        /// the foundation, including zero, is kept.
        /// </summary>
        public static FoundationDTO ToDTO(FoundationDefinition foundation)
            => new FoundationDTO
            {
                Id = foundation.Id, 
                Name = foundation.Name, 
                Columns = foundation.Columns,
                Operators = FoundationOperatorHandler.GetStandardOperators(),
                CustomOperators = foundation.CustomOperators, 
                MaxRows = foundation.MaxRows ?? (int)CPortDBAppSettings.FoundationDefaultRows,
                TimeoutSeconds = foundation.TimeoutSeconds ?? (int)CPortDBAppSettings.FoundationDefaultTimeOut
            };
    }
}
