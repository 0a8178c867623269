using System;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows.Forms;
using vBot.Core;
using vBot.Core.Plugins;

namespace vBot.Helper;

public class HelperPlugin : IPlugin
{
	public string InternalName => "Helper";

	public string DisplayName => "Helper";

	public bool DisplayAsTab => true;

	public int Index => 20;

	public bool RequireIngame => false;

	public void Initialize()
	{
		UIThreadInvoke.Invoke(() =>
		{
			// Any failure setting the culture is swallowed, so the start is still logged.
			try
			{
				LocaleHelpers.SetCulture("en_US");
			}
			catch
			{
			}
		});
		Logger.Log("Helper - Started");
	}

	/// <summary>
	/// Each read creates a new help view, so callers should keep the control they get.
	/// </summary>
	public Control View => new renlaTra.Helper.Views.Main();

	public void Translate()
	{
		LocaleHelpers.TranslateForm(this, Translations.Current);
	}
}
