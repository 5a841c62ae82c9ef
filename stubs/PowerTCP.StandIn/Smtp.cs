// Stand-in for the commercial Dart PowerTCP Smtp component. emldetach never sends mail with it: the form's
// designer code only creates it and sets these properties.
using System.Collections.Specialized;
using System.ComponentModel;

namespace Dart.PowerTCP.Mail
{
	public class Smtp : Component
	{
		public Smtp(IContainer container)
		{
			container.Add(this);
		}

		public StringCollection DnsServers { get; set; }
		public int DnsServerTimeout { get; set; }
		public object Editor { get; set; }
		public string HelloName { get; set; }
		public string MailFrom { get; set; }
	}
}
