/*
 * Appends plain text runs and command-driven hyperlinks to the end of a RichTextBox. Each append
 * goes into the last Paragraph among its blocks, and a new paragraph is created only when none
 * exists. Successive calls therefore build up one paragraph rather than adding a paragraph per
 * call.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace Drive.FrameworkExtensions
{
    public static class RichTextBoxExtension
    {
        public static void AppendText(this RichTextBox richTextBlock, string text)
        {
            Paragraph paragraphToInsert =
                GetParagraphToInsert(richTextBlock);

            paragraphToInsert.Inlines.Add(
                new Run { Text = text });
        }

        public static void AppendUriWithAction(this RichTextBox richTextBlock, string text, Action action)
        {
            Paragraph paragraphToInsert =
                GetParagraphToInsert(richTextBlock);

            // Clicking the link runs the given action through a RelayCommand, and its colour comes
            // from the named application brush.
            var link = new Hyperlink
            {
                TargetName = "_blank",
                Command = new RelayCommand(action),
                Foreground = AppResources.Get<System.Windows.Media.Brush>("UI_Application_Subtle_Brush")
            };
            link.Inlines.Add(text);

            paragraphToInsert.Inlines.Add(link);
        }

        private static Paragraph GetParagraphToInsert(
            this RichTextBox richTextBlock)
        {
            // Blocks that are not paragraphs are skipped, so new inlines can land in a paragraph
            // that sits before trailing non-paragraph blocks.
            var paragraphToInsert =
                richTextBlock.Blocks.LastOrDefault(x => x as Paragraph != null)
                    as Paragraph;

            if (paragraphToInsert == null)
            {
                paragraphToInsert = new Paragraph();
                richTextBlock.Blocks.Add(paragraphToInsert);
            }

            return paragraphToInsert;
        }
    }
}
