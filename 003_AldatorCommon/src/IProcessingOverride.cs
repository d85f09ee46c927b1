using System;

namespace Aldator.Common
{
	/// <summary>
	/// Allows the client plugin to trigger GUI messages with a call back
	/// </summary>
	public interface IProcessingOverride
	{
		/// <summary>
		/// Displays a message from a plugin through the host's GUI.
		/// </summary>
		void DisplayMessage(String message);
	}
}
