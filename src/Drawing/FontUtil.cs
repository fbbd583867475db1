/*
 * Converts fonts and alignments to and from text, and shortens text to fit a width.
 * ParseFont(string) reads the "name,size,styles" form that ParseFont(Font) writes. The
 * HashtableString overloads and SaveFontToStyles map a Font to and from CSS-like keys such as
 * font-family and text-decoration. CreateFittingTextString measures candidate strings with a
 * Graphics until one fits.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using Beldavia.Text;
using System.Windows.Forms;

namespace Beldavia.Drawing
{
	public static class FontUtil
	{
		public static Font ParseFont(string fontDescription)
		{

			#region example
			// parse a string like "Arial,11" or "FontName, 11, Bold, Italic" into a Font instance
			#endregion
			Match m1 = Regex.Match(fontDescription, "([^,]+)\\s*(?:,\\s*(\\d+(?:\\.\\d+)?))?\\s*(?:,?(.*))");
			// Group 1 takes everything before the first comma, group 2 an optional number and
			// group 3 the rest. For "Arial, 11.5, Bold, Italic" this gives "Arial", "11.5" and "
			// Bold, Italic".
			if (m1.Success)
			{
				string fontFamily = m1.Groups[1].Value; //"Arial"
				float sizeEm = 11; //11
				// The pattern always defines three groups; an unmatched group has an empty Value,
				// which leaves the size at 11.
				if (m1.Groups.Count > 2)
				{
					string fontSizeString = m1.Groups[2].Value;
					if (fontSizeString.Length > 0)
					{
						// The regex allows only digits with an optional dot-and-digits part, and
						// the invariant culture makes the dot the decimal separator in every
						// locale.
						sizeEm = float.Parse(fontSizeString, CultureInfo.InvariantCulture);
					}
				}	

				FontStyle fontStyle = FontStyle.Regular;
				if (m1.Groups.Count > 3)
				{
					string fontStyleString = m1.Groups[3].Value;
					if (fontStyleString != null)
					{
						// Splits on commas with any surrounding spaces. Unknown words are ignored,
						// and repeated words just OR in the same bit.
						string[] fontStyles = Regex.Split(fontStyleString.Trim(), "\\s*,\\s*");
						foreach (string style in fontStyles)
						{
							if (StringUtil.EqualsIgnoreCase(style, "bold"))
								fontStyle |= FontStyle.Bold;
							else if(StringUtil.EqualsIgnoreCase(style, "italic"))
								fontStyle |= FontStyle.Italic;
							else if(StringUtil.EqualsIgnoreCase(style, "strikeout"))
								fontStyle |= FontStyle.Strikeout;
							else if(StringUtil.EqualsIgnoreCase(style, "underline"))
								fontStyle |= FontStyle.Underline;
						}
					}
				}

				// Errors from the Font constructor, such as a size of 0, are swallowed, so the
				// method returns null instead of throwing.
				try
				{ return new Font(fontFamily, sizeEm, fontStyle); }
				catch { }
			}

			return null;
		}



		/// <summary>
		/// Writes the form that ParseFont(string) reads, with style words in a fixed order; for
		/// example, bold italic 11 Arial becomes "Arial,11,Bold,Italic".
		/// </summary>
		public static string ParseFont(Font font)
		{
			string metaInformation = font.Name + "," + font.Size.ToString(CultureInfo.InvariantCulture);
			if (font.Bold)
				metaInformation += ",Bold";
			if (font.Italic)
				metaInformation += ",Italic";
			if (font.Underline)
				metaInformation += ",Underline";
			if (font.Strikeout)
				metaInformation += ",Strikeout";

			return metaInformation;
		}

		/// <summary>
		/// A single value sets both axes: "Center" centres both ways, while "Near,Center" gives
		/// Alignment Near and LineAlignment Center. Null or blank input returns null.
		/// </summary>
		public static StringFormat ParseStringFormat(string stringFormatDescription)
		{
			// typische Werte sind "Center,Center" oder "Near,Center"
			if (stringFormatDescription != null && stringFormatDescription.Trim().Length > 0)
			{
				string[] strs = stringFormatDescription.Split(new char[]{','});
				string firstFormat = strs[0];
				string secondFormat = firstFormat;
				if (strs.Length > 1)
					secondFormat = strs[1];

				StringFormat sf = new StringFormat();
				sf.Alignment = ParseStringAlignment(firstFormat);
				sf.LineAlignment = ParseStringAlignment(secondFormat);
				return sf;
			}
			else
				return null;
		}

		/// <summary>
		/// Any text other than center or far, compared ignoring case, gives Near.
		/// </summary>
		public static StringAlignment ParseStringAlignment(string alignment)
		{
			if (StringUtil.EqualsIgnoreCase(alignment, "center"))
				return StringAlignment.Center;
			else if (StringUtil.EqualsIgnoreCase(alignment, "far"))
				return StringAlignment.Far;
			else
				return StringAlignment.Near;
		}

		/// <summary>
		/// Removes one character per round and appends appendix once any character has been cut,
		/// until the measured width is at most maxLength. For "Hello" with "...", it tries "Hello",
		/// then "Hell...", then "Hel...", and so on.
		/// </summary>
		public static string CreateFittingTextString(string text, Font font, Graphics g, int maxLength, string appendix)
		{
			bool hasToBeTruncated = false;
			string result;
			string initialText = text;
			while (true)
			{
				result = text;
				if (result.Length == 0)
				{
					// Once the text is used up, it falls back to the first original character
					// without the appendix.
					result = initialText.Length > 0 ? "" + initialText[0] : ""; //immer mindestens ein zeichen ausgeben
				}
				else
					if (hasToBeTruncated)
					result += appendix;
				if (g.MeasureString(result, font).Width <= maxLength)
					break;

				// Reached only when even that single character is too wide, so the result is an
				// empty string.
				if (text.Length == 0)
				{//den leerstring komplett ausgeben, da das schon minimal ist
					result = "";
					break;
				}

				hasToBeTruncated = true; //zur verzeichnung des kuerzens   
				text = text.Substring(0, text.Length - 1); //das letzte zeichen abschneiden
			}
			return result;
		}

		public static Font ParseFont(HashtableString styles)
		{
			// Uses the Windows Forms default control font to supply the size and styles that the
			// styles table leaves out.
			Font defaultFont = Control.DefaultFont;
			return ParseFont(styles, defaultFont);
		}
		/// <summary>
		/// this method recognizes the css font elements font-family, font-size, font-weight, font-style and text-decoration
		/// </summary>
		public static Font ParseFont(HashtableString styles, Font defaultFont)
		{
			string fontFamily = styles["font-family"];
			string fontSizeString = styles["font-size"];
			float fontSize = StringUtil.ToFloat(fontSizeString, defaultFont.Size);

			FontStyle fontStyle = FontStyle.Regular;
			string weightString = styles["font-weight",""];
			// "bold" sets Bold, and "normal" keeps the default font's boldness. Any other value,
			// such as "700", gives no bold.
			fontStyle |= (StringUtil.EqualsIgnoreCase(weightString, "bold") || (StringUtil.Equals(weightString, "normal") && defaultFont.Bold)) ? 
				FontStyle.Bold : FontStyle.Regular;
			string styleString = styles["font-style",""];
			fontStyle |= (StringUtil.EqualsIgnoreCase(styleString, "italic") || 
				(StringUtil.EqualsIgnoreCase(styleString, "normal") && defaultFont.Italic) ) ? 
				FontStyle.Italic : FontStyle.Regular;
			string decoString = styles["text-decoration"];
			StringTokenizer decoTokenizer = new StringTokenizer(decoString, ",", " ");
			// Underline and strikeout start from the default font. The tokens are then applied in
			// order, so "underline, none" ends with neither, while "line-through" on an underlined
			// default gives both.
			fontStyle |= defaultFont.Underline ? FontStyle.Underline :  FontStyle.Regular;
			fontStyle |= defaultFont.Strikeout ? FontStyle.Strikeout : FontStyle.Regular;
			// http://www.w3.org/TR/REC-CSS2/text.html says the following:
			// Conforming HTML user agents are not required to support text decoration (a UA may simply ignore the text-decoration property).
			// However, it is suggested that conforming HTML user agents make a best effort to render text-decoration in a manner that
			// is consistent with the spirit of this specification.
			foreach (string deco in decoTokenizer)
			{
				// inheritance of text decoration is not supported (http://www.w3.org/TR/REC-CSS2/propidx.html)
				if (StringUtil.EqualsIgnoreCase(deco, "none"))
				{
					fontStyle &= ~FontStyle.Underline;
					fontStyle &= ~FontStyle.Strikeout;
				}
				else if (StringUtil.EqualsIgnoreCase(deco, "underline"))
					fontStyle |= FontStyle.Underline;
				else if(StringUtil.EqualsIgnoreCase(deco, "line-through"))
					fontStyle |= FontStyle.Strikeout;
				// blink in unsupported
			}
			return new Font(fontFamily, fontSize, fontStyle);
		}
		public static void SaveFontToStyles(HashtableString styles, Font font)
		{
			// All font keys are removed first, so a null font leaves styles with no font entries
			// at all. The two spacing keys are removed but never written back.
			styles.Remove("font-family");
			styles.Remove("font-size");
			styles.Remove("font-weight");
			styles.Remove("font-style");
			styles.Remove("text-decoration");
			styles.Remove("word-spacing");
			styles.Remove("letter-spacing");
			if (font != null)
			{
				styles["font-family"] = font.FontFamily.Name;
				styles["font-size"] = "" + font.Size;
				styles["font-weight"] = font.Bold ? "bold" : "normal";
				styles["font-style"] = font.Italic ? "italic" : "normal";
				// line-trough, overline, underline; not supported is blink
				string deco = "";
				if (font.Strikeout)
				{
					deco += "line-through";
				}
				if (font.Underline)
				{
					if (deco.Length > 0)
						deco += ", ";
					deco += "underline";
				}
				// "none" is written out so that ParseFont clears decorations inherited from its
				// default font when it reads the styles back.
				if (deco.Length == 0)
					deco = "none";
				styles["text-decoration"] = deco;
			}

		}
	}

}
