/*
 * Delegate signature for handlers that receive the sender and an AccountEventArgs.
 */
namespace belreren.Events;

public delegate void AccountEventHandler(object sender, AccountEventArgs e);
