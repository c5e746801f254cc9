/*
 * Attached property that lets XAML bind RTF text to a RichTextBox. Each time the value changes,
 * the text is parsed into a new FlowDocument, which then replaces the box's document.
 */
namespace ZenlaNia.Citavi.DbServer.Setup
{
  using System;
  using System.IO;
  using System.Text;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Documents;

  public class RichTextBoxHelper : DependencyObject
  {
    #region DependencyProperties

    public static readonly DependencyProperty DocumentRtfProperty =
      DependencyProperty.RegisterAttached("DocumentRtf", typeof(string), typeof(RichTextBoxHelper),
        new FrameworkPropertyMetadata
        {
          PropertyChangedCallback = (obj, e) =>
                                      {
                                        // The cast throws if the property is set on anything other
                                        // than a RichTextBox.
                                        var richTextBox = (RichTextBox)obj;

                                        // Load the RTF text into a new document
                                        var rtf = GetDocumentRtf(richTextBox);
                                        // The text is loaded into a fresh document rather than the
                                        // current one, so content from the previous value is never
                                        // merged in.
                                        var document = new FlowDocument();
                                        var range = new TextRange(document.ContentStart, document.ContentEnd);
                                        try
                                        {
                                          // The string is encoded as ASCII before it is parsed as
                                          // RTF. If the value is null or parsing fails, the
                                          // exception is swallowed and the box keeps its old
                                          // document, because the new one is assigned only after a
                                          // successful load.
                                          range.Load(new MemoryStream(Encoding.ASCII.GetBytes(rtf)), DataFormats.Rtf);
                                          richTextBox.Document = document;
                                        }
                                        catch (Exception)
                                        {
                                        }
                                      },
        });

    public static string GetDocumentRtf(DependencyObject obj)
    {
      return (string)obj.GetValue(DocumentRtfProperty);
    }

    public static void SetDocumentRtf(DependencyObject obj, string value)
    {
      obj.SetValue(DocumentRtfProperty, value);
    }

    #endregion
  }
}
