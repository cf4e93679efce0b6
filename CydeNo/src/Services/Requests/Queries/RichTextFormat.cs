/*
 * PlainText is an alias of Plain, so both equal 1, while Html is 0.
 */
namespace CydeNo.Services.Requests.Queries
{
    public enum RichTextFormat
    {
        Html,
        Plain,
        PlainText = Plain
    }
}
