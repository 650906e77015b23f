/*
 * Shows a title string in the TitleLabel content control, reading and writing the text through
 * static helpers that cast their argument to ContentControl.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Elvadex.MeasurementModules.Gui.Settings
{
	public partial class SettingControlTitle : UserControl
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SettingControlTitle()
		{
            InitializeComponent();
        }

		public SettingControlTitle(string text) : this()
		{
			// The chained this() runs InitializeComponent first, so TitleLabel exists before the
			// text is written to it.
			Text = text;
		}

		public string Text
		{ [MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				if (GetContent(TitleLabel) != null)
				{
					// Any non-null content is turned into text with ToString, so non-string
					// content comes back in its string form.
					return GetContent(TitleLabel).ToString();
				}
				return null;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
				SetContent(TitleLabel, value);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static object GetContent(object o)
		{
            return ((ContentControl)o).Content;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal static void SetContent(object o, object x)
		{
			((ContentControl)o).Content = x;
		}

	}
}
