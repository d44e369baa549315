/*
 * A viewer window that shows the contents of a license source chosen by radio button: a single
 * license line, a license file or an assembly. Process builds the matching LicenseBox, LicenseFile
 * or LicenseAssembly from the text box. It then either disposes that object and shows a warning,
 * or hands it to Link, which keeps it in m_bunch and subscribes to its NeedsRecheck event.
 * DumpBunch renders the source's check result and its sets, grouped as valid, expired or
 * unrecognized, into TextBlockContent; it runs once right away and again whenever the linked bunch
 * raises NeedsRecheck. Drag and drop classifies the dragged data, selects the matching radio
 * button, fills the text box and calls Process.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;

namespace Brimerel.Selteren.Licensing.LicenseViewer
{
	public partial class MainWindow : Window
	{
		#region Private enums

		/// <summary>
		/// Result of classifying dragged data; Invalid makes the drop target refuse the drag and
		/// makes a drop do nothing.
		/// </summary>
		private enum SourceKind
		{
			Invalid,
			Line,
			File,
			Assembly
		}

		#endregion

		#region Private fields

		/// <summary>
		/// The one source currently shown and watched; the window owns it, Unlink disposes it, and
		/// it is null when nothing is linked.
		/// </summary>
		private LicenseBunch						m_bunch;

		#endregion

		#region Construction

		public MainWindow ()
		{
			InitializeComponent();
		}

		#endregion

		#region Private methods

		/// <summary>
		/// Re-renders the whole view when the linked bunch signals a recheck; a sender that is not
		/// a LicenseBunch is ignored.
		/// </summary>
		private void NeedsRecheck (Object sender, EventArgs e)
		{
			LicenseBunch bunch = sender as LicenseBunch;

			if (bunch != null) {
				DumpBunch(bunch);
			}
		}

		/// <summary>
		/// Warning style (gray italic) and FillContent's normal style (black) both replace the
		/// whole text rather than appending to it.
		/// </summary>
		private void FillContentWithWarning (String warning)
		{
			TextBlockContent.Text = warning;
			TextBlockContent.FontStyle = FontStyles.Italic;
			TextBlockContent.Foreground = Brushes.Gray;
		}

		private void FillContent (String content)
		{
			TextBlockContent.Text = content;
			TextBlockContent.FontStyle = FontStyles.Normal;
			TextBlockContent.Foreground = Brushes.Black;
		}

		/// <summary>
		/// Appends the product and version clause; a target with a Build value is shown as an exact
		/// version, otherwise as a prefix, e.g. family "X", version "2.1", no build gives: used by
		/// "X" running a version starting with 2.1 followed by a space.
		/// </summary>
		private void DumpRestriction (Target.LicenseTarget target, StringBuilder sb)
		{
			sb.Append("used by ");

			if (String.IsNullOrEmpty(target.FamilyName)) {
				sb.Append ("any product ");
			} else {
				sb.AppendFormat("\"{0}\" ", target.FamilyName);
			}

			if (String.IsNullOrEmpty(target.Version)) {
				sb.Append ("running any version");
			} else {
				if (target.Build.HasValue) {
					sb.Append ("running a version of " + target.Version);
				} else {
					sb.Append ("running a version starting with " + target.Version);
				}
			}

			sb.Append (' ');
		}

		/// <summary>
		/// A set with license strings produces one line per string, each repeating its timeout,
		/// target and maintainer; a set without strings is shown as an assembly entry "signed by"
		/// its maintainer. A null set adds nothing.
		/// </summary>
		private void Dump (LicenseSet set, StringBuilder sb)
		{
			if (set != null) {
				Source.AssemblySource	    assemblySource = set.Source as Source.AssemblySource;

				if (set.Licenses.Count > 0) {
					foreach (String l in set.Licenses) {
						sb.Append(String.Format(NumberFormatInfo.CurrentInfo, "Until {0:g}: {1} ", set.Timeout, l));

						Target.AssemblyTarget	    assemblyTarget = set.Target as Target.AssemblyTarget;
						Target.RegularTarget	    regularTarget = set.Target as Target.RegularTarget;

						if (assemblyTarget != null) {
							// An assembly target is called "this assembly" only when the set came
							// from an assembly source whose full name matches the target's full
							// name.
							if ((assemblySource != null) && (assemblySource.Assembly.GetName().FullName == assemblyTarget.TargetName.FullName)) {
								sb.Append ("for this assembly ");
							} else {
								sb.Append("for " + assemblyTarget.TargetName + " ");
							}

							DumpRestriction (assemblyTarget, sb);

						} else if (regularTarget != null) {
							sb.Append ("for ");
							if (regularTarget.InstrumentIdentification.HasValue) {
								// Instrument id as at least 12 uppercase hex digits, zero-padded,
								// e.g. 255 becomes 0000000000FF.
								sb.Append (String.Format(NumberFormatInfo.InvariantInfo, "{0:X12} ", regularTarget.InstrumentIdentification.Value));
							} else {
								sb.Append ("any instrument ");
							}

							// A tolerance of 5 minutes or less is not mentioned; 3 hours prints
							// "3h", 45 minutes prints "45min".
							if (regularTarget.Tolerance.TotalMinutes > 5) {
								sb.Append ("with a media removal tolerance of ");
								if (regularTarget.Tolerance.TotalHours >= 1) {
									sb.Append(String.Format(NumberFormatInfo.CurrentInfo, "{0:F0}h ", regularTarget.Tolerance.TotalHours));
								} else {
									sb.Append(String.Format(NumberFormatInfo.CurrentInfo, "{0:F0}min ", regularTarget.Tolerance.TotalMinutes));
								}
							}
							DumpRestriction (regularTarget, sb);

						} else {
							sb.Append ("(invalid) ");
						}

						sb.AppendLine(String.Format(NumberFormatInfo.CurrentInfo, "granted by {0}", set.Maintainer));
					}
				} else {
					Target.AssemblyTarget		assemblyTarget = set.Target as Target.AssemblyTarget;

					if (assemblyTarget != null) {
						if ((assemblySource != null) && (assemblySource.Assembly.GetName().FullName == assemblyTarget.TargetName.FullName)) {
							sb.Append ("this assembly ");
						} else {
							sb.Append(assemblyTarget.TargetName + " ");
						}
						sb.Append ("called by ");

						sb.Append(assemblyTarget.Version == "" ? "any executing software version " : "version \"" + assemblyTarget.Version + "\" of the executing software ");

						sb.AppendLine(String.Format(NumberFormatInfo.CurrentInfo, "signed by {0}", set.Maintainer));
					} else {
						sb.AppendLine ("(invalid)");
					}
				}
			}
		}

		/// <summary>
		/// Re-checks the source against the current time and rebuilds the whole text. Initial and
		/// Gone stop with a warning, and an unknown result also ends with a warning. GoneUnhandled
		/// and Changed only add a note before the license list.
		/// </summary>
		private void DumpBunch (LicenseBunch bunch)
		{
			StringBuilder				sb = new StringBuilder();
			LicenseCheckResult			result;

			bunch.Source.Reset();

			IList<LicenseSet>			allSets;
			IEnumerable<LicenseSet>		genericSets, regularSets, expiredSets, validSets;

			result = bunch.Source.Check(DateTime.Now);

			switch (result) {
				case LicenseCheckResult.Initial:
					FillContentWithWarning ("The source name is invalid.");
					return;
				case LicenseCheckResult.GoneUnhandled:
					sb.AppendLine ("The source has been removed.");
					sb.AppendLine ("Licenses are in tolerance time.");
					sb.AppendLine ();
					break;
				case LicenseCheckResult.Changed:
					sb.AppendLine ("The source has been changed.");
					sb.AppendLine ();
					break;
				case LicenseCheckResult.Gone:
					FillContentWithWarning ("The source has been removed.");
					return;
				case LicenseCheckResult.Unchanged:
					break;
				default:
					FillContentWithWarning ("Unknown state " + bunch.Source.Check(DateTime.Now));
					return;
			}

			allSets = bunch.Licenses;
			if (allSets.Count == 0) {
				sb.AppendLine("The source does not contain data.");
				FillContent(sb.ToString());
				return;
			}

			// Sets whose target type is Invalid are lines that were not recognized; they are
			// listed raw at the end, and if no other sets exist the view stops with a message.
			genericSets = allSets.Where(n => n.TargetType == Target.LicenseTargetType.Invalid);
			regularSets = allSets.Where(n => n.TargetType != Target.LicenseTargetType.Invalid);

			if ((genericSets.Count() > 0) && (regularSets.Count() == 0)) {
				sb.AppendLine("The file does not contain (valid) licenses.");
				FillContent(sb.ToString());
				return;
			}

			// Captured once so both lazy Where queries, which run again on every Count and
			// foreach, compare against the same instant and each set lands in exactly one group.
			DateTime					now = DateTime.Now;

			expiredSets = regularSets.Where(n => n.Timeout <= now);
			validSets = regularSets.Where(n => n.Timeout > now);

			if (validSets.Count() > 0) {
				sb.AppendLine("Valid licenses:");
				foreach (LicenseSet n in validSets) {
					Dump (n, sb);
				}
				sb.AppendLine();
			}
			if (expiredSets.Count() > 0) {
				sb.AppendLine("Expired licenses:");
				foreach (LicenseSet n in expiredSets) {
					Dump (n, sb);
				}
				sb.AppendLine();
			}
			if (genericSets.Count() > 0) {
				sb.AppendLine("Invalid licenses or lines not recognized:");
				foreach (LicenseSet n in genericSets) {
					sb.AppendLine(n.LicenseString);
				}
				sb.AppendLine();
			}

			FillContent(sb.ToString());
		}

		/// <summary>
		/// Shows a line that CheckAuthority parsed. The license strings are joined with the current
		/// culture's list separator. The version counts as exact only if ParseVersion succeeds and
		/// yields a build. An already expired line gets an "already expired:" header and warning
		/// style.
		/// </summary>
		private void DumpAuthority (int keyNumber, List<String> licenseStrings, DateTime timeout, String maintainer, String version, String family)
		{
			StringBuilder	sb = new StringBuilder(512);

			sb.Append(String.Format(NumberFormatInfo.CurrentInfo, "For key {0} until {1:g}: {2} ", keyNumber, timeout, String.Join(CultureInfo.CurrentCulture.TextInfo.ListSeparator, licenseStrings.ToArray())));

			sb.Append ("used by ");

			if (String.IsNullOrEmpty(family)) {
				sb.Append ("any product ");
			} else {
				sb.AppendFormat("\"{0}\" ", family);
			}

			if (String.IsNullOrEmpty(version)) {
				sb.Append ("running any version");
			} else
			{
				int?	majorVersion;
				int?	minorVersion;
				int?	servicePack;
				int?	build;

				if (Target.LicenseTarget.ParseVersion(version, out majorVersion, out minorVersion, out servicePack, out build) && (build != null)) {
					sb.Append ("running a version of " + version);
				} else {
					sb.Append ("running a version starting with " + version);
				}
			}

			sb.Append (" granted by ");
			sb.AppendLine (maintainer);

			if (timeout <= DateTime.Now) {
				sb.Insert(0, "already expired:" + Environment.NewLine);
				FillContentWithWarning(sb.ToString());
			} else {
				FillContent(sb.ToString());
			}
		}

		/// <summary>
		/// Unsubscribes before disposing, so the window no longer reacts to a source it has
		/// released.
		/// </summary>
		private void Unlink ()
		{
			if (m_bunch != null) {
				m_bunch.NeedsRecheck -= NeedsRecheck;
				m_bunch.Dispose();
				m_bunch = null;
			}
		}

		/// <summary>
		/// Always releases the previous source first, so at most one bunch is subscribed; passing
		/// null just clears the view's link.
		/// </summary>
		private void Link (LicenseBunch bunch)
		{
			Unlink();

			m_bunch = bunch;

			if (m_bunch != null) {
				m_bunch.NeedsRecheck += NeedsRecheck;
			}
		}

		/// <summary>
		/// Each branch either links the new source, handing ownership to m_bunch, or unlinks the
		/// old one, disposes the new one and shows a warning. This way a stale source is never left
		/// watched behind a different message.
		/// </summary>
		private void Process ()
		{
			if (RadioButtonLicenseLine.IsChecked ?? false) {
				// Not a using block: the linked box stays usable until Unlink disposes it.
				LicenseBox box = new LicenseBox (TextBoxSourceName.Text);
				{
					IList<LicenseSet> licenses = box.Licenses;

					if (licenses.Count == 0) {
						if (String.IsNullOrEmpty(TextBoxSourceName.Text.Trim())) {
							FillContentWithWarning("Select source and \"Process\" ...");
						} else {
							FillContentWithWarning("This line is considered to be a comment.");
						}
						Unlink();
						box.Dispose();
					}
					else if (licenses[0].TargetType == Target.LicenseTargetType.Invalid) {
						Unlink();
						box.Dispose();

						int					    keyNumber;
						List<String>		    licenseStrings;
						DateTime			    timeout;
						String				    maintainer;
						String					version;
						String					family;

						if (LicenseSet.CheckAuthority (TextBoxSourceName.Text, out keyNumber, out licenseStrings, out timeout, out maintainer, out version, out family)) {
							DumpAuthority (keyNumber, licenseStrings, timeout, maintainer, version, family);
						} else {
							FillContentWithWarning("This line is not a valid license." + Environment.NewLine + Environment.NewLine + "Is the source type correct?");
						}
					} else {
						Link (box);
						DumpBunch (box);
					}
				}
			} else if (RadioButtonLicenseFile.IsChecked ?? false) {
				// Not a using block: the linked file keeps watching until Unlink disposes it.
				LicenseFile file = new LicenseFile (TextBoxSourceName.Text);
				{
					// Only Unchanged with nothing but unrecognized lines, and Initial, are
					// rejected here; other results are linked so DumpBunch can report them, for
					// example a file that is gone.
					switch (file.Source.Check(DateTime.Now)) {
						case LicenseCheckResult.Unchanged: {
								int validLines = 0;
								foreach (LicenseSet n in file.Licenses) {
									if (n.TargetType != Target.LicenseTargetType.Invalid) {
										validLines++;
									}
								}
								if ((file.Licenses.Count > 0) && (validLines == 0)) {
									FillContentWithWarning("The file does not contain (valid) licenses.");
									Unlink();
									file.Dispose();
									return;
								}
							}
							break;
						case LicenseCheckResult.Initial:
							FillContentWithWarning("The file name is invalid.");
							Unlink();
							file.Dispose();
							return;
					}
					Link (file);
					DumpBunch (file);
				}
			} else if (RadioButtonAssembly.IsChecked ?? false) {
				// Unlinking first means a failed load leaves nothing linked and the exception
				// message is shown; ReflectionOnlyLoadFrom loads the assembly's metadata without
				// running its code.
				Unlink();

				System.Reflection.Assembly		assembly;

				try {
					assembly = System.Reflection.Assembly.ReflectionOnlyLoadFrom (TextBoxSourceName.Text);
				} catch (Exception ex) {
					FillContentWithWarning(Path.GetFileName(TextBoxSourceName.Text) + ": " + Environment.NewLine + ex.Message);
					return;
				}

				// Not a using block: the linked assembly stays usable until Unlink disposes it.
				LicenseAssembly file = new LicenseAssembly (assembly);
				{
					if (file.Licenses.Count == 0) {
						file.Dispose();
						FillContentWithWarning(Path.GetFileName(TextBoxSourceName.Text) + ": " + Environment.NewLine + "The assembly does not contain licenses.");
					} else {
						Link (file);
						DumpBunch (file);
					}
				}
			}
		}

		private void ButtonProcess_Click (object sender, RoutedEventArgs e)
		{
			Process();
		}

		/// <summary>
		/// A file drop must carry exactly one file. Text is first tried as a license line and then
		/// as a path. Any exception gives Invalid with byFileDrop false.
		/// </summary>
		private SourceKind AnalyzeDragSource (IDataObject data, out bool byFileDrop)
		{
			try {
				String []		files = data.GetData(DataFormats.FileDrop, true) as String[];

				if (files != null) {
					byFileDrop = true;

					if (files.Length != 1) {
						return SourceKind.Invalid;
					}
					return AnalyzeDragSourceFilename (files[0]);
				} else {
					byFileDrop = false;

					String			text = data.GetData(DataFormats.UnicodeText, true) as String;

					if (text != null) {
						using (LicenseBox box = new LicenseBox (text)) {
							IList<LicenseSet>	licenses = box.Licenses;

							if ((licenses.Count > 0) && (licenses[0].TargetType != Target.LicenseTargetType.Invalid)) {
								return SourceKind.Line;
							}
						}
						return AnalyzeDragSourceFilename (text);
					}
					return SourceKind.Invalid;
				}
			} catch {
			}
			byFileDrop = false;
			return SourceKind.Invalid;
		}

		/// <summary>
		/// Tries the path as an assembly first; an assembly that loads but has no licenses is
		/// rejected without trying it as a license file. A load failure falls through to the
		/// license file attempt, which counts as File only if some set has a valid target.
		/// </summary>
		private SourceKind AnalyzeDragSourceFilename (String fn)
		{
			try {
				if (!File.Exists(fn)) {
					return SourceKind.Invalid;
				}

				System.Reflection.Assembly	    assembly = System.Reflection.Assembly.ReflectionOnlyLoadFrom (fn);

				if (assembly != null) {
					using (LicenseAssembly contents = new LicenseAssembly (assembly)) {

						return (contents.Licenses.Count() > 0) ? SourceKind.Assembly : SourceKind.Invalid;
					}
				}
			} catch {
			}
			try {
				using (LicenseFile contents = new LicenseFile (fn)) {

					foreach (LicenseSet n in contents.Licenses) {
						if (n.TargetType != Target.LicenseTargetType.Invalid) {
							return SourceKind.File;
						}
					}
					return SourceKind.Invalid;
				}
			} catch {
			}
			return SourceKind.Invalid;
		}

		private void TextBoxSourceName_PreviewDragEnter (object sender, DragEventArgs e)
		{
			// Re-runs the full classification on each enter or over event, which may open the file
			// or assembly each time.
			e.Handled = true;

			Boolean		isFileDrop;
			SourceKind	kind = AnalyzeDragSource(e.Data, out isFileDrop);

			if (kind == SourceKind.Invalid) {
				e.Effects = DragDropEffects.None;
			} else {
				// Link is preferred for files and assemblies, then Copy, then Move, otherwise
				// whatever the source allows.
				if (((e.AllowedEffects & DragDropEffects.Link) != 0) && ((kind == SourceKind.File) || (kind == SourceKind.Assembly))) {
					e.Effects = DragDropEffects.Link;
				}
				else if ((e.AllowedEffects & DragDropEffects.Copy) != 0) {
					e.Effects = DragDropEffects.Copy;
				}
				else if ((e.AllowedEffects & DragDropEffects.Move) != 0) {
					e.Effects = DragDropEffects.Move;
				}
				else {
					e.Effects = e.AllowedEffects;
				}
			}
		}

		private void TextBoxSourceName_PreviewDragOver (object sender, DragEventArgs e)
		{
			TextBoxSourceName_PreviewDragEnter(sender, e);
		}

		/// <summary>
		/// Classifies the data again at drop time; an Invalid kind leaves the radio buttons, text
		/// box and view unchanged.
		/// </summary>
		private void TextBoxSourceName_PreviewDrop (object sender, DragEventArgs e)
		{
			e.Handled = true;

			Boolean		isFileDrop;
			SourceKind	kind = AnalyzeDragSource(e.Data, out isFileDrop);

			String		data = "";

			if (isFileDrop) {
				String[]	files = e.Data.GetData(DataFormats.FileDrop, true) as String[];

				// Reading only files[0] is enough because a non-Invalid file drop was classified
				// from exactly one file.
				if ((files != null) && (files[0] != null)) {
					data = files[0];
				}
			} else {
				data = e.Data.GetData(DataFormats.UnicodeText, true) as String;
			}

			switch (kind) {
			case SourceKind.Line:
				RadioButtonLicenseLine.IsChecked = true;
				TextBoxSourceName.Text = data;
				Process();
				break;
			case SourceKind.File:
				RadioButtonLicenseFile.IsChecked = true;
				TextBoxSourceName.Text = data;
				Process();
				break;
			case SourceKind.Assembly:
				RadioButtonAssembly.IsChecked = true;
				TextBoxSourceName.Text = data;
				Process();
				break;
			}
		}

		#endregion
	}
}
