/*
 * A control that reports changed and valid state, each with a change event, and saves or loads its
 * settings.
 */
using System;

namespace Beldavia.Windows.Forms
{
	public interface IPropertiesControl
	{
		bool IsChanged { get; }
		bool IsValid { get; }

		event EventHandler IsChangedChanged;
		event EventHandler IsValidChanged;

		void SaveSettings();
		void LoadSettings();
	}
}
