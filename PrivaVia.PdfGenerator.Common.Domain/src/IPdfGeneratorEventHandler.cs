/*
 * Declares the two callbacks a generator notifies: one when generation starts, and one with a
 * changed PDF status.
 */
using System;

namespace PrivaVia.PdfGenerator.Common.Domain
{
    public interface IPdfGeneratorEventHandler
    {
        void PdfGeneratorStarted(object sender, EventArgs e);
        void PdfStatusChanged(object sender, PdfStatusChangedEventArgs args);
    }
}
