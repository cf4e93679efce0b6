/*
 * Reads a bundled text resource and shows it on the page as a series of wrapped TextBlocks. Setup
 * keeps the page, forces left-to-right flow, then calls LoadContent, which groups the lines into
 * blocks and hands each one to the page.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Resources;
using Drive.FrameworkExtensions;
using Drive.Pages.Interfaces;

namespace Drive.Presenters.Pages
{
    /// <summary>
    /// OpenSourceSoftwarePage presenter
    /// </summary>
    public class OpenSourceSoftwarePagePresenter : ApplicationPagePresenter
    {
        #region Private Fields

        /// <summary>
        /// IOpenSourceSoftwarePage
        /// </summary>
        IOpenSourceSoftwarePage openSourceSoftwarePage;
        #endregion Private Fields

        #region ApplicationPagePresenter

        /// <summary>
        /// Setups the specified page.
        /// </summary>
        /// <param name="page">The page.</param>
        public override void Setup(IPage page)
        {
            openSourceSoftwarePage = (IOpenSourceSoftwarePage)page;
            (page as FrameworkElement).FlowDirection = FlowDirection.LeftToRight;
            LoadContent();
        }

        #endregion ApplicationPagePresenter

        #region Private Methods

        /// <summary>
        /// Loads the content.
        /// </summary>
        private void LoadContent()
        {
            //create a resource stream
            StreamResourceInfo streamResourceInfo = Application.GetResourceStream(new Uri("Assets/Extras/oss.txt", UriKind.Relative));

            // Closing the reader also closes the resource stream.
            using (StreamReader textReader = new StreamReader(streamResourceInfo.Stream))
            {
                string currentLine = "";
                string previousLine = "";
                int eachLinesCount = 0;
                TextBlock textBlock = GetStyledTextBlock();
                while ((currentLine = textReader.ReadLine()) != null)
                {
                    // A new block starts at a paragraph start (a blank line followed by a
                    // non-blank one), at the last line, or once five lines are collected. For
                    // example, six non-blank lines go into a block of five and then a new block
                    // for the sixth.
                    if ((previousLine == "" && currentLine != "") || textReader.EndOfStream || (eachLinesCount >= 5))
                    {
                        AddTextBlock(textBlock);
                        eachLinesCount = 0;
                        textBlock = GetStyledTextBlock();
                    }
                    textBlock.Inlines.Add(currentLine);
                    // Only blank lines add an explicit LineBreak.
                    if (currentLine.Trim() == "")
                    {
                        textBlock.Inlines.Add(new LineBreak());
                    }
                    eachLinesCount++;
                    previousLine = currentLine;
                }
                // The last line always ends up in this leftover block, because EndOfStream starts
                // a fresh block before it. An empty file adds nothing here.
                if (textBlock.Inlines.Count > 0)
                {
                    AddTextBlock(textBlock);
                }
            }
        }

        /// <summary>
        /// Add textblock to the Panel
        /// </summary>
        /// <param name="textBlock">Textblock object</param>
        private void AddTextBlock(TextBlock textBlock)
        {
            openSourceSoftwarePage.AddTextBlock(textBlock);
        }

        /// <summary>
        /// Styles the text block.
        /// </summary>
        /// <returns>Created textblock</returns>
        private TextBlock GetStyledTextBlock()
        {
            TextBlock textBlock = new TextBlock();
            // Wrapping lets long licence lines fit the page width.
            textBlock.TextWrapping = TextWrapping.Wrap;
            return textBlock;
        }

        #endregion Private Methods
    }
}
