/*
 * Backs an NSComboBox with the Items list, giving the count, the item at an index, and
 * case-insensitive index lookup and prefix completion.
 */
using AppKit;
using Foundation;
using System;
using System.Collections.Generic;

namespace VelraLio.Hardware.PinPad {
	public class ComboBoxDataSource : NSComboBoxDataSource {
		public readonly List<string> Items = new List<string> ();

		public override string CompletedString(NSComboBox comboBox, string uncompletedString)
		{
			// Returns the first item in list order that starts with the typed text, or null if
			// none does.
			return Items.Find (n => n.StartsWith (uncompletedString, StringComparison.InvariantCultureIgnoreCase));
		}

		public override nint IndexOfItem(NSComboBox comboBox, string value)
		{
			// Returns -1 when no item equals the value.
			return Items.FindIndex (n => n.Equals (value, StringComparison.InvariantCultureIgnoreCase));
		}

		public override nint ItemCount(NSComboBox comboBox)
		{
			return Items.Count;
		}

		public override NSObject ObjectValueForItem(NSComboBox comboBox, nint index)
		{
			return NSObject.FromObject (Items [(int) index]);
		}
	}
}
