/*
 * Carries an Account, and optionally a UI element, through an event. Both values are fixed at
 * construction.
 */
using System;
using belreren.Classes;
using System.Windows;

namespace belreren.Events
{
	public class AccountEventArgs : EventArgs
	{
		public AccountEventArgs(Account account, FrameworkElement element = null)
		{
			Acc = account;
			Element = element;
		}

		public Account Acc { get; private set; }
		public FrameworkElement Element { get; private set; }
	}
}
