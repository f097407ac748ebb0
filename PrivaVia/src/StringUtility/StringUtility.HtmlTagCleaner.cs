using System.Collections;
using System.Text.RegularExpressions;
using System.Text;
using System;
using PrivaVia.Utility.StringExtensions;
using System.Net;

namespace PrivaVia.StringUtility
{
	/// <summary>
	/// Removes HTML tags outside a whitelist, filters the attributes of the tags it keeps, and
	/// converts between HTML and plain text.
	/// </summary>
	public class HtmlTagCleaner
	{
		public enum AllowedTags
		{
			Basic,
			Advanced,
			None,
			Medium
		}

		/// <summary>
		/// Tag names are matched exactly as they are written in the markup, so these entries are
		/// lowercase.
		/// </summary>
		private static readonly string[] basicTags = new[] {
			"b", "strong", "u", "i", "em", "a", "br","p", "div",
			"cite", "ol", "ul", "li"
		};

		private static readonly string[] mediumTags = new[] {
			"h1","h2","h3","ol","ul","li","b","strong","i","em","a","u",
			"hr","table","tr","td","s", "strike","p","div","br","blockquote",
			"img","sub","sup","caption","tbody","embed"
		};

		private static readonly string[] advancedTags = new[] {
			"h1","h2","h3","ol","ul","li","b","strong","i","em","a","u",
			"hr","table","tr","td","s", "strike","p","div","br","blockquote","embed","img"
		};

		private static readonly string[] noTags = new string[0];

		/// <summary>
		/// Removes all tags from htmlcode
		/// </summary>
		public static string StripTags(string instr)
		{
			return StripTags(instr, AllowedTags.None);
		}

		public static void StripTags(ref Hashtable data,params string[] keys)
		{
			StripTags(ref data,AllowedTags.None,keys);
		}

		public static void StripTags(ref Hashtable data,AllowedTags tags,params string[] keys)
		{
			foreach(string key in keys)
			{
				if(data.ContainsKey(key) && data[key] is string)
					data[key] = StripTags((string) data[key],tags);
			}
		}

		/// <summary>
		/// Removes all tags from htmlcode except the tags you specify in AllowedTags enum
		/// </summary>
		public static string StripTags(string instr, AllowedTags tags)
		{
			string[] tagArr;
			switch(tags)
			{
				case AllowedTags.Advanced:
					tagArr = advancedTags;
					break;
				case AllowedTags.Medium:
					tagArr = mediumTags;
					break;
				case AllowedTags.Basic:
					tagArr = basicTags;
					break;
				case AllowedTags.None:
					tagArr = noTags;
					break;
				default:
					tagArr = noTags;
					break;
			}

			return StripTags(instr,tagArr);
		}

		/// <summary>
		/// Removes all tags from html except the ones specified in the array. Will clean 
		/// HTML.
		/// </summary>
		public static string StripTags(string instr, string[] tagArr)
		{
			// The tag group may be empty, as in "<>" or "< b>". No whitelist contains an empty
			// name, so such matches are always removed. Attributes run lazily up to the first '>'.
			Regex regEx = new Regex(
				@"<(?<endtag>\/*)(?<tag>[a-zA-Z0-9]*)(?<attributes>(?:[^>]|\n)*?)>", 
				RegexOptions.Compiled | RegexOptions.Multiline | RegexOptions.IgnoreCase | RegexOptions.IgnorePatternWhitespace);

			MatchCollection matches = regEx.Matches(instr);

			// The match indexes refer to the original string. diff is how much shorter instr has
			// become since then.
			int diff = 0;
			foreach(Match match in matches)
			{
				string tag = match.Groups["tag"].Value;
				string atts = match.Groups["attributes"].Value;

				// strip disallowed tags but not their contents
				if(Array.IndexOf(tagArr, tag) < 0)
				{
					// A removed tag becomes a space so the words around it do not run together.
					// With no tags allowed, "one<br>two" gives "one two", and diff grows by 3.
					instr = instr.Remove(match.Index - diff, match.Length);
					instr = instr.Insert(match.Index - diff, " ");
					diff += match.Length - 1;
				}
					// keep allowed tags but clean their attributes
				else
				{
					// Only the attribute span is replaced. The tag name and any leading '/' stay.
					// A trailing "/" counts as an attribute, so "<br/>" comes out as "<br>".
					string newAtts = CleanAttributes(atts,tag);
					
					// CleanAttributes returns a single space when it keeps nothing. Dropping it
					// avoids output like "<b >".
					newAtts = newAtts.Equals(" ") ? "" : newAtts;

					int index = match.Groups["attributes"].Index;
					int length = match.Groups["attributes"].Length;
					instr = instr.Remove(index - diff , length);
					instr = instr.Insert(index - diff, newAtts);
					diff += length - newAtts.Length;
				}
			}

			return instr; 
		}

		/// <summary>
		/// The whitelist depends on the tag. The result starts with a space, and each kept
		/// attribute is followed by one and written with double quotes, for example ` href="x" `.
		/// </summary>
		protected static string CleanAttributes(string atts, string tag)
		{
			string[] whiteList;
			switch(tag)
			{
				case "a":
					whiteList= new string[]{"href","title","name", "target"};
					break;

				case "embed" :
					whiteList= new string[]{"src","type","pluginspage","play","loop","width","height","menu","wmode",
											"allowfullscreen"};
					break;

				default:
					whiteList = new string[] {
												 "style","dir","align","height","width","alt","hspace","vspace","border","src",
												 "cellspacing","cellpadding","summary","colspan","rowspan","bordercolor",
												 "bgcolor","valign"
											 };
					break;
			}

			// A value is either double-quoted or runs up to the next whitespace, so a
			// single-quoted value keeps its quotes. Attributes without "=" never match and are
			// dropped.
			Regex regEx = new Regex(
				@"(?<attribute>\w+)\s*=\s*((""(?<attrvalue>[^""]+)"")|(?<attrvalue>[^\s]+))",RegexOptions.Compiled | RegexOptions.CultureInvariant);

			MatchCollection matches = regEx.Matches(atts);

			// build the new attribute list
			StringBuilder builder = new StringBuilder(" ");
			foreach(Match match in matches)
			{
				// Only the name is lowercased, so HREF passes the whitelist. The value keeps its
				// case.
				string attName = match.Groups["attribute"].Value.ToLower();
				string attValue = match.Groups["attrvalue"].Value;

				if(Array.IndexOf(whiteList, attName) >= 0 && !HasScriptContent(attName, attValue))
				{
					builder.AppendFormat("{0}=\"{1}\" ", attName, attValue.Replace("\"", "&quot;"));
				}
			}
			
			return builder.ToString(); 
		}

		/// <summary>
		/// Decodes entities and drops whitespace, control characters, quotes and backslashes before
		/// checking. For example, "java&amp;#09;script:" is reduced to "javascript:".
		/// </summary>
		private static bool HasScriptContent(string attName, string attValue)
		{
			StringBuilder normalized = new StringBuilder();
			foreach(char c in WebUtility.HtmlDecode(attValue))
			{
				if(!char.IsWhiteSpace(c) && !char.IsControl(c) && c != '\'' && c != '"' && c != '\\')
					normalized.Append(c);
			}
			string v = normalized.ToString().ToLowerInvariant();

			// In style the keywords count anywhere in the value. In other attributes they count
			// only at the start.
			if(attName == "style")
				return v.Contains("javascript:") || v.Contains("vbscript:") || v.Contains("expression(");

			return v.StartsWith("javascript:", StringComparison.Ordinal) || v.StartsWith("vbscript:", StringComparison.Ordinal);
		}


		/// <summary>
		/// Converts the basic HTML produced by a rich text editor into its 
		/// basic script representation. This is a kind of really simple unpacking of HTML.
		/// </summary>
		public static string ConvertHTML2Text(string text)
		{
			return ConvertHTML2Text(text,null);
		}

		/// <summary>
		/// Converts the basic HTML produced by a rich text editor into its 
		/// basic script representation. This is a kind of really simple unpacking of HTML.
		/// </summary>
		/// <param name="text"></param>
		/// <param name="baseHostname">If specified this host name is used to make relative links absolute</param>
		public static string ConvertHTML2Text(string text,string baseHostname)
		{
			return ConvertHTML2Text(text,baseHostname,true);
		}

		/// <summary>
		/// Converts the basic HTML produced by a rich text editor into its 
		/// basic script representation. This is a kind of really simple unpacking of HTML.
		/// </summary>
		public static string ConvertHTML2Text(string text, string baseHostname, bool removeNewlines)
		{
			return HtmlTagCleaner.ConvertHTML2Text(text,baseHostname,removeNewlines,false);
		}


		public static string ConvertHTML2Text(string text, string baseHostname, bool removeNewlines, bool newlinesToSpace)
		{
			// Blank input is returned as given.
			if(text.IsNullOrWhiteSpace()) return text;

			// * remove existing newlines
			if(removeNewlines)
			{
				string replace = newlinesToSpace ? " " : string.Empty;
                // Source newlines are removed first, so only the tags mapped below produce line
                // breaks in the output.
                text = Regex.Replace(text,@"\r|\n",replace);
			}

            // * now remap any <br/> tags in text to \r\n
            text = Regex.Replace(text, "<br[^>]*>|<br[^>]*/>", "\r\n", RegexOptions.IgnoreCase);

            text = Regex.Replace(text, "<h[1-9][^>]*>", "* ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</h[1-9]>", "\r\n\r\n", RegexOptions.IgnoreCase);

            // KLUDGE: This is quick and dirty, not perfect HTML indentation handling!
            text = Regex.Replace(text, "<(ul|ol|dl)[^>]*>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<li[^>]*>", "  * ", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</li>", "\r\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "</(ul|ol|dl)>", "\r\n", RegexOptions.IgnoreCase);
            
            // replace <hr> with dashes
            text = Regex.Replace(text, @"<hr[^>]*>|<hr[^>]*/>","--------------------------------------------\r\n",RegexOptions.IgnoreCase);

            // * Remove all style, script.
            text = Regex.Replace(text,@"<style[^>]*>(?:.|\n|\r)+?</style[^>]*>","", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"<script[^>]*>(?:.|\n|\r)+?</script[^>]*>", "", RegexOptions.IgnoreCase);

            // replace open <p>
            text = Regex.Replace(text,"<p[^>]*>","",RegexOptions.IgnoreCase);

            // replace close </p> with closing double \r\n
            text = Regex.Replace(text,"</p>","\r\n\r\n",RegexOptions.IgnoreCase);

            // replace all links with links and href info
            HtmlMatchEvaluator match = new HtmlMatchEvaluator(baseHostname);
            // This must run before the generic tag removal, which would otherwise drop the href.
            // Only double-quoted hrefs are converted, and only when the link text holds no further
            // tag.
            text = Regex.Replace(text, @"<a\s+[^>]*href=""([^""]+)""[^>]*>([^<]+)</a>", match.Replace);

			// kill all remaining tags
			text = Regex.Replace(text,@"<[^>]*>","");
			// This runs before decoding so the entity becomes the word rather than the symbol.
			text = Regex.Replace(text, "&euro;", "euro");
			// Decoding runs last, so a '<' that comes from "&lt;" is not removed as a tag.
			text = WebUtility.HtmlDecode(text);

			return text;
		}

		private class HtmlMatchEvaluator
		{
			public string Hostname;

			public HtmlMatchEvaluator(string hostname)
			{
				Hostname = hostname;
			}

			public string Replace(Match m)
			{
				if(Hostname != null)
				{
					string url = m.Groups[1].Value;
					if(!url.StartsWith("http://") && !url.StartsWith("https://"))
					{
						if(url.StartsWith("/"))
							url = "http://" + Hostname + url;
						else
							if(url.StartsWith("www"))
								url = "http://" + url;
							else
								url = "http://" + Hostname + "/" + url;
					}
									
					return m.Groups[2].Value + " [" + url + "]";
				}

				return m.Groups[2].Value + " [" + m.Groups[1].Value + "]";
			}

		}


		/// <summary>
		/// Only handles the double-encoded forms such as "&amp;amp;aelig;". Single-encoded entities
		/// are left unchanged.
		/// </summary>
		public static string ConvertDanishHTML2Text(string text)
		{
			text = text.Replace("&amp;aelig;","æ");
			text = text.Replace("&amp;oslash;","ø");
			text = text.Replace("&amp;aring;","å");

			return text;
		}


		/// <summary>
		/// Converts plain text into HTML.
		/// Line breaks are preserved and returned as break tags.
		/// </summary>
		public static string ConvertText2HTML(string text)
		{
			return ConvertText2HTML(text,false);
		}


		/// <summary>
		/// Converts plain text into HTML, either as paragraphs (one per line) or with
		/// line breaks returned as break tags.
		/// </summary>
		public static string ConvertText2HTML(string text,bool usePTags)
		{
			if(usePTags)
			{
				string[] lines = Utility.SplitLineBreaks2Array(text,0,Utility.TrimMode.Both,Utility.TrimMode.Both);
                text = "<p>"  + Utility.Join("</p><p>", lines) + "</p>";
			}
			else
			{
				// The "\n" is kept after each break tag, so the source stays line-broken. "\r\n"
				// becomes "\r<br/>\n".
				text = text.Replace("\n","<br/>\n");
			}

			return text;
		}

		[Obsolete("Some JavaScript can get through here. Consider using DOMPurify on the client instead.")]
		public static string StripJavaScript(string htmlString)
		{
			return StripPotentiallyHarmfulAttributes(StripScriptTags(htmlString));
		}


		/// <summary>
		/// These attributes support javascript that can do bad things on a user's browser. The attribute names
		/// get a non-breaking space appended so that the attribute no longer has the same name.
		/// </summary>
		private static readonly string[] potentiallyHarmfulAttributes = new[]
		{
			"onmouseover", "onmouseout", "onload", "onblur", "onchange", "onclick", "ondblclick", "onerror", "onfocus", "onkeydown", "onkeypress", "onkeyup",
			"onmousedown", "onmousemove", "onmouseup", "onreset", "onselect", "onsubmit", "onunload"
		};

		/// <summary>
		/// Appending "&amp;nbsp;" renames event attributes, so "onclick=" becomes
		/// "onclick&amp;nbsp;=". The same words in plain text change too.
		/// </summary>
		private static string StripPotentiallyHarmfulAttributes(string htmlString)
		{
			string stripped = htmlString;

			foreach (var potentiallyHarmfulAttribute in potentiallyHarmfulAttributes)
			{
				stripped = Utility.ReplaceCaseInsensitively(stripped, potentiallyHarmfulAttribute, potentiallyHarmfulAttribute + "&nbsp;");
			}

			// also clean up any javascript pseudo-protocol hrefs!
			// first find all hrefs

			MatchCollection anchorTags = Regex.Matches(stripped,
													   "(<a.*?>.*?</a>)",RegexOptions.IgnoreCase | RegexOptions.Singleline);

			foreach (Match anchorTag in anchorTags)
			{
				var m = Regex.Match(anchorTag.Groups[1].Value,
								   @"href\s*=\s*(?:[""'](?<1>[^""']*)[""']|(?<1>\S+))",
								   RegexOptions.IgnoreCase | RegexOptions.Singleline);
				
				if (m.Success)
				{
					// Decoding and removing line breaks lets "javascript&#58;" and "java\nscript:"
					// match as well.
					var hrefContent = WebUtility.HtmlDecode(m.Groups[1].Value);
					hrefContent = hrefContent.Replace("\n","");
					hrefContent = hrefContent.Replace("\r", "");

					var javaScriptMatch = Regex.Match(hrefContent,
												"javascript:",
												RegexOptions.IgnoreCase | RegexOptions.Singleline);

					if(javaScriptMatch.Success)

					stripped = Utility.ReplaceCaseInsensitively(stripped, anchorTag.Value,"");
				}
			}

			return stripped;
		}


		private static string StripScriptTags(string htmlString)
		{
			// Null or empty input gives an empty string.
			if(string.IsNullOrEmpty(htmlString)) return string.Empty;
			// Singleline lets a script span lines. The lazy match removes each script on its own
			// and keeps the text between scripts.
			Regex script = new Regex(
				@"<script([^>]*)>.*?<\/script>",(RegexOptions.IgnoreCase | RegexOptions.Singleline));
			
			return script.Replace(htmlString,"");
		}

		/// <summary>
		/// Returns null when there is no match. The greedy content runs from the first opening tag
		/// to the last closing tag.
		/// </summary>
		public static string ExtractTagContent(string tag, string htmlString)
		{
			string result = null;

			var match = Regex.Match(htmlString,
									string.Format(@"<{0}[^>]*?>(?<content>.*)</{0}[^>]*>", tag),
									RegexOptions.IgnoreCase | RegexOptions.Singleline);
			if(match.Success) {
				result = match.Groups["content"].Value;
			}

			return result;
		}
	}
}
