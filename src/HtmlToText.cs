using System.IO;using HtmlAgilityPack;namespace AllertaMeteo.control{/// <summary>
/// Helper class to convert Html to plain text
/// </summary>
public static class HtmlToText
{
/// <summary>
/// Null gives an empty string. Whitespace-only text and script or style content are dropped; only p
/// elements add a line break.
/// </summary>
public static string ConvertHtml(string html)
{
if (html == null)
{
return string.Empty;
}
var doc = new HtmlDocument();
doc.LoadHtml(html);
using (StringWriter sw = new StringWriter())
{
ConvertTo(doc.DocumentNode, sw);
sw.Flush();
return sw.ToString();
}
}
private static void ConvertContentTo(HtmlNode node, TextWriter outText)
{
foreach(HtmlNode subnode in node.ChildNodes)
{
ConvertTo(subnode, outText);
}
}
public static void ConvertTo(HtmlNode node, TextWriter outText)
{
switch(node.NodeType)
{
case HtmlNodeType.Comment:
// don't output comments
break;
case HtmlNodeType.Document:
ConvertContentTo(node, outText);
break;
case HtmlNodeType.Text:
// script and style must not be output
string parentName = node.ParentNode.Name;
if ((parentName == "script") || (parentName == "style"))
break;
// get text
string html = ((HtmlTextNode)node).Text;
// is it in fact a special closing node output as text?
if (HtmlNode.IsOverlappedClosingElement(html))
break;
// check the text is meaningful and not a bunch of empty whitespaces
if (html.Trim().Length > 0)
{
outText.Write(HtmlEntity.DeEntitize(html));
}
break;
case HtmlNodeType.Element:
switch(node.Name)
{
// The break is written before the paragraph's content, so the output starts with one when the HTML
// opens with a paragraph.
case "p":
// add a carriage return
outText.Write("\r\n");
break;
}
if (node.HasChildNodes)
{
ConvertContentTo(node, outText);
}
break;
}
}
}


}
