/*
 * Implements IMessageBox by passing each request straight to the WPF MessageBox.
 */
using ElteLix.ManagedPrintServices.Client.Agent.Common.Contracts;
using System.Windows;

namespace ElteLix.ManagedPrintServices.Client.Agent.Common
{
	/// <summary>
	/// Standard Message Box for showing messages to the User.
	/// </summary>
	public class StandardMessageBox : IMessageBox
	{
		#region Constructors

		/// <summary>
		/// Creates a new instance of this class.
		/// </summary>
		public StandardMessageBox()
		{
		}

		#endregion

		#region IMessageBox Members

		/// <summary>
		/// Blocks until the user closes the dialog and returns the result MessageBox reports.
		/// </summary>
		public MessageBoxResult ShowMessage(string message, string title, MessageBoxButton button, MessageBoxImage image, MessageBoxResult defaultResult)
		{
			return MessageBox.Show(message, title, button, image, defaultResult);
		}
		#endregion
	}
}
