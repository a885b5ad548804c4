/*
 * Prints one cell number as a label centered on the page. The number appears in large bold type
 * above a black strip carrying the website text, framed on the top and sides, and every size on
 * the label is derived from the font size. GetPrinterNames supplies the printer list for the
 * settings dialog.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Linq;

namespace ObsaTia;

public static class PrintHelper
{
    private const string BrandingUrl = AppConstants.WebsiteDisplay;

    /// <summary>
    /// Возвращает список имён принтеров (кроме PDF) для выпадающего списка.
    /// </summary>
    public static string[] GetPrinterNames()
    {
        // The match ignores case, so any name containing "pdf" in upper or lower case is dropped.
        return PrinterSettings.InstalledPrinters
            .Cast<string>()
            .Where(name => name.IndexOf("PDF", StringComparison.OrdinalIgnoreCase) < 0)
            .ToArray();
    }

    /// <summary>
    /// Clamps the font size to 8–500, so 4 becomes 8 and 600 becomes 500; this matches the range
    /// SettingsWindow accepts.
    /// </summary>
    public static void PrintCell(int cell, string? printerName = null, int fontSize = 72)
    {
        if (fontSize < 8) fontSize = 8;
        if (fontSize > 500) fontSize = 500;

        using var doc = new PrintDocument();
        if (!string.IsNullOrWhiteSpace(printerName))
        {
            // An empty name or a failed assignment leaves the document on the default printer.
            try { doc.PrinterSettings.PrinterName = printerName; } catch { }
        }
        doc.PrinterSettings.Copies = 1;
        doc.DocumentName = $"Ячейка {cell}";
        doc.PrintPage += (_, e) =>
        {
            var text = $"{cell}";
            using var font = new Font("Arial", fontSize, System.Drawing.FontStyle.Bold);
            var g = e.Graphics;
            var size = g.MeasureString(text, font);

            // At size 72 this gives a padding of 10.8, a gap of 4.86, a line width of 3 and a
            // strip height of 25.2. At size 8 the padding is raised to 4 and the line width to 1.
            float pad = Math.Max(4f, fontSize * 0.15f);    // отступ сверху и снизу в группе
            float gap = pad * 0.45f;                        // тонкий отступ между группами
            float lineW = Math.Max(1f, fontSize / 24f);      // толщина линии
            float brandH = fontSize * 0.35f;                 // высота полоски бренда

            float outerW = size.Width + pad * 2;
            // Padding is counted only above the number; below it, the gap leads straight into the
            // strip.
            float outerH = size.Height + pad + gap + brandH;

            // Centering uses the full page bounds rather than the margins, so a label wider than
            // the page gets a negative left edge.
            float frameLeft = (e.PageBounds.Width - outerW) / 2f;
            float frameTop = (e.PageBounds.Height - outerH) / 2f;

            float innerLeft = frameLeft + pad;
            float innerTop = frameTop + pad;

            // Группа 1: номер ячейки — только текст, без обводки
            g.DrawString(text, font, Brushes.Black, innerLeft, innerTop);

            // Группа 2: полоска бренда — чёрный фон, белый текст
            float brandTop = frameTop + pad + size.Height + gap;

            // Закрашиваем фон
            using (var bgBrush = new SolidBrush(System.Drawing.Color.Black))
            {
                g.FillRectangle(bgBrush, frameLeft, brandTop, outerW, brandH);
            }

            // Адаптивный шрифт: ~18% от размера шрифта цифр, но не меньше 6pt (читаемость)
            var brandFontSize = Math.Max(6f, fontSize * 0.18f);
            // At size 72 the strip text is 12.96 pt; at size 8 it is held at 6 pt.
            using var brandFont = new Font("Arial", brandFontSize, System.Drawing.FontStyle.Regular);
            var urlSize = g.MeasureString(BrandingUrl, brandFont);
            // The text is centered in the strip both ways; if it is wider than the frame, it
            // spills past both sides.
            var brandTextX = frameLeft + (outerW - urlSize.Width) / 2f;
            var brandTextY = brandTop + (brandH - urlSize.Height) / 2f;
            using (var whiteBrush = new SolidBrush(System.Drawing.Color.White))
            {
                g.DrawString(BrandingUrl, brandFont, whiteBrush, brandTextX, brandTextY);
            }

            // Обводка внешнего контура
            using (var pen = new Pen(System.Drawing.Color.Black, lineW))
            {
                g.DrawLine(pen, frameLeft, frameTop, frameLeft + outerW, frameTop); // верх
                g.DrawLine(pen, frameLeft, frameTop, frameLeft, frameTop + outerH); // левый
                g.DrawLine(pen, frameLeft + outerW, frameTop, frameLeft + outerW, frameTop + outerH); // правый
                // Нет нижней линии - чтобы полоска была встроена
            }

            e.HasMorePages = false;
        };
        // Exceptions from Print reach the caller, and MainWindow shows them as a warning.
        doc.Print();
    }
}
