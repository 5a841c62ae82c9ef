// Stand-in for the commercial Dart PowerTCP Mail component (message reading): only the members emldetach
// calls, with the MIME parsing and decoding handed to MimeKit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MimeKit;

namespace Dart.PowerTCP.Mail
{
	/// <summary>One message, or one multipart part of it, read from a stream.</summary>
	public class MessageStream
	{
		/// <summary>The message's content type, "" when it has no Content-Type header.</summary>
		public string ContentType { get; private set; } = "";
		public MailAddress From { get; private set; } = new MailAddress(null);
		/// <summary>Every part of the message, at any depth, whose disposition is attachment and that has a file name.</summary>
		public List<AttachmentStream> Attachments { get; private set; } = new List<AttachmentStream>();
		public MessageParts Parts { get; private set; } = new MessageParts(null);

		public MessageStream(Stream stream)
		{
			MimeMessage message;
			try
			{
				message = MimeMessage.Load(stream);
			}
			catch (FormatException)
			{
				return; // not a message at all: no content type and no attachments
			}
			if (message.Body != null && message.Body.Headers.Contains(HeaderId.ContentType))
			{
				ContentType = message.Body.ContentType.MimeType;
			}
			From = new MailAddress(message.From.Mailboxes.FirstOrDefault());
			foreach (MimeEntity entity in message.Attachments.Where(IsNamedAttachment))
			{
				Attachments.Add(new AttachmentStream(entity));
			}
			Parts = new MessageParts(message.Body as Multipart);
		}

		internal MessageStream(Multipart multipart)
		{
			ContentType = multipart.ContentType.MimeType;
			Parts = new MessageParts(multipart);
		}

		internal static string FileNameOf(MimeEntity entity)
		{
			return entity.ContentDisposition?.FileName ?? entity.ContentType.Name ?? "";
		}

		/// <summary>An attachment goes to Attachments only with a file name; one without is left among the parts.</summary>
		internal static bool IsNamedAttachment(MimeEntity entity)
		{
			return entity.IsAttachment && FileNameOf(entity) != "";
		}

		/// <summary>Writes the decoded content of a part; for a message/rfc822 part, the whole message.</summary>
		internal static void WriteContent(MimeEntity entity, Stream target)
		{
			if (entity is MessagePart)
			{
				((MessagePart)entity).Message.WriteTo(target);
			}
			else if (entity is MimePart)
			{
				((MimePart)entity).Content?.DecodeTo(target);
			}
			else
			{
				entity.WriteTo(target);
			}
		}
	}

	/// <summary>The direct children of a multipart that are not named attachments; a single-part message has none.</summary>
	public class MessageParts
	{
		public List<MessagePartStream> Simple { get; private set; } = new List<MessagePartStream>();
		public List<MessageStream> Complex { get; private set; } = new List<MessageStream>();
		public int Count { get { return Simple.Count + Complex.Count; } }

		internal MessageParts(Multipart multipart)
		{
			if (multipart == null) return;
			foreach (MimeEntity child in multipart)
			{
				if (MessageStream.IsNamedAttachment(child)) continue;
				if (child is Multipart)
				{
					Complex.Add(new MessageStream((Multipart)child));
				}
				else
				{
					Simple.Add(new MessagePartStream(child));
				}
			}
		}
	}

	public class MessagePartStream
	{
		/// <summary>The bare content type, such as "text/plain".</summary>
		public string ContentType { get; private set; }
		public string FileName { get; private set; }
		public MemoryStream Content { get; private set; } = new MemoryStream();

		internal MessagePartStream(MimeEntity entity)
		{
			ContentType = entity.ContentType.MimeType;
			FileName = MessageStream.FileNameOf(entity);
			MessageStream.WriteContent(entity, Content);
		}
	}

	public class AttachmentStream
	{
		private readonly MimeEntity entity;

		public string FileName { get; private set; }

		internal AttachmentStream(MimeEntity entity)
		{
			this.entity = entity;
			FileName = MessageStream.FileNameOf(entity);
		}

		/// <summary>Writes the decoded content to path.</summary>
		public void Save(string path)
		{
			using (FileStream file = File.Create(path))
			{
				MessageStream.WriteContent(entity, file);
			}
		}
	}

	/// <summary>The sender; each member is "" when the message has no sender.</summary>
	public class MailAddress
	{
		public string Address { get; private set; } = "";
		public string User { get; private set; } = "";
		public string Domain { get; private set; } = "";
		public string Friendly { get; private set; } = "";

		internal MailAddress(MailboxAddress mailbox)
		{
			if (mailbox == null) return;
			Address = mailbox.Address;
			User = mailbox.LocalPart;
			Domain = mailbox.Domain;
			Friendly = mailbox.Name ?? "";
		}
	}
}
