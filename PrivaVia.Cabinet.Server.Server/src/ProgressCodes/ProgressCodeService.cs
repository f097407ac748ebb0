/*
 * Deletes a batch of progress codes for one user. A code that is in use is deactivated if the
 * request is confirmed. Otherwise the call ends with a confirmation exception that lists those
 * codes. Codes not in use are deleted straight away in the same pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using CuttingEdge.Conditions;
using log4net;
using PrivaVia.Product.F2.Common.ProgressCodes;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.ProgressCodes
{
    public class ProgressCodeService
    {

        private static readonly Utility.LocalizeFormatDelegate _ = Utility.FileLocalizer.Default.Localize;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(ProgressCodeService));

        /// <summary>
        /// The user passed to the constructor, also used to build the handler.
        /// </summary>
        private EsdhUserInfo CurrentUser { get; set; }

        private ProgressCodeHandler Handler { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ProgressCodeService"/> class.
        /// </summary>
        /// <param name="uinf">The uinf.</param>
        public ProgressCodeService(EsdhUserInfo uinf)
        {
            CurrentUser = uinf;
            Handler = new ProgressCodeHandler(CurrentUser);
        }

        /// <summary>
        /// Deletes the progress codes.
        /// </summary>
        /// <param name="args">The delete progress code args.</param>
        /// <returns>Result of the deleting with an updated list of progress codes.</returns>
        /// <exception cref="PrivaVia.ErrorHandling.UserConfirmationException">The progress code is in use</exception>
        /// <exception cref="ErrorHandling.UserConfirmationException">The progress code is in use</exception>
        public DeleteProgressCodesResult DeleteProgressCodes(DeleteProgressCodesArgs args)
        {
            // Both checks throw before any code is touched when args or its list is null.
            Condition.Requires(args, "args").IsNotNull();
            Condition.Requires(args.ProgressCodes, "ProgressCodes").IsNotNull();

            var result = new DeleteProgressCodesResult();
            var codesToDeactivate = new List<string>();

            // Codes are handled one at a time, so a failure partway through leaves earlier
            // deletions and deactivations in place.
            foreach (var progressCode in args.ProgressCodes)
            {
                if (Handler.ProgressCodeIsInUse(progressCode))
                {
                    // Confirmed applies to every in-use code in the batch, not to each code
                    // separately.
                    if (args.Confirmed)
                    {
                        Handler.DeactivateProgressCode(progressCode);
                    }
                    else
                    {
                        codesToDeactivate.Add(progressCode.Code);
                    }
                }
                else
                {
                    // Codes not in use are deleted even when the call later ends in the
                    // confirmation exception. For example, with A in use and B unused and
                    // Confirmed false, B is deleted and the exception names A.
                    Handler.DeleteProgressCode(progressCode);
                }
            }

            //If some could not be deleted.
            if (codesToDeactivate.Count > 0)
            {
                // Blank lines surround the list, with one code per line, so the list stands apart
                // inside the {0} placeholder.
                string codesString = Environment.NewLine + Environment.NewLine +
                    string.Join(Environment.NewLine, codesToDeactivate) +
                                     Environment.NewLine + Environment.NewLine;
                string confirmText = _("The following progress codes could not be deleted as they are in use:{0}Do you wish to deactivate the progress codes instead?", codesString);

                // No result is returned on this path. Sending the request again with Confirmed set
                // takes the deactivate branch for these codes.
                throw new UserConfirmationException(confirmText, _("The progress code is in use"));
            }

            // The returned list includes inactive codes, so deactivated ones still appear.
            result.ProgressCodes = Handler.GetProgressCodes(true);
            return result;
        }
    }
}
