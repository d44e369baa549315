/*
 * Fluent extension setters for WPF Run and Paragraph elements. Each overload assigns one font
 * property (size, colour, style, weight or family name) and returns the same instance. This lets
 * calls be chained, as in new Run(text).Set(12.0).Set(FontWeights.Bold).
 */
using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace Brimerel.Selteren.Licensing.LicenseViewer
{
	public static class FormatExtender
	{
		public static Run Set(this Run run, double size)
		{
			run.FontSize = size;

			return run;
		}

		public static Run Set(this Run run, Color color)
		{
			// Each call creates a new SolidColorBrush and replaces any existing Foreground brush
			// rather than changing it.
			run.Foreground = new SolidColorBrush(color);

			return run;
		}

		public static Run Set(this Run run, FontStyle style)
		{
			run.FontStyle = style;

			return run;
		}

		public static Run Set(this Run run, FontWeight fontWeight)
		{
			run.FontWeight = fontWeight;

			return run;
		}

		public static Run Set(this Run run, String familyName)
		{
			run.FontFamily = new FontFamily(familyName);

			return run;
		}

		public static Paragraph Set(this Paragraph para, double size)
		{
			para.FontSize = size;

			return para;
		}

		public static Paragraph Set(this Paragraph para, Color color)
		{
			para.Foreground = new SolidColorBrush(color);

			return para;
		}

		public static Paragraph Set(this Paragraph para, FontStyle style)
		{
			para.FontStyle = style;

			return para;
		}

		public static Paragraph Set(this Paragraph para, FontWeight fontWeight)
		{
			para.FontWeight = fontWeight;

			return para;
		}

		public static Paragraph Set(this Paragraph para, String familyName)
		{
			para.FontFamily = new FontFamily(familyName);

			return para;
		}
	}
}
