/*
 * Adds no behavior of its own: each constructor passes its alert code and other arguments
 * unchanged to the matching CommunicationException constructor.
 */
using System;
using Aldator.Common.Exceptions;

namespace Aldator.Common.Exceptions
{
	[Serializable()]
	public class UnableServerConnect: CommunicationException
	{
		public UnableServerConnect(int aAlertCode) : base(aAlertCode)
		{
		}

		public UnableServerConnect(int aAlertCode, string aMessage) : base(aAlertCode, aMessage)
		{
		}

		public UnableServerConnect(int aAlertCode, string aMessage, Exception aInnerException) : base(aAlertCode, aMessage, aInnerException)
		{
		}

		/// <summary>
		/// Also passes a URL and a server response string on to the base exception.
		/// </summary>
		public UnableServerConnect(int aAlertCode, string aMessage, Exception aInnerException, string aURL, string aServerResponse) : base(aAlertCode, aMessage, aInnerException, aURL, aServerResponse)
		{
		}

	}
}
