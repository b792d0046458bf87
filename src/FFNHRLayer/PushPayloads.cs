using System.Collections.Generic;

namespace FFNHRLayer
{
	/// <summary>
	/// What a SignalR packet carries for the SNS fallback: the payload and the target's endpoint ARNs.
	/// </summary>
	public class SigRBase
	{
		public string messagePayload;
		public List<string> androidDeviceID;
		public List<string> iosDeviceID;
	}

	/// <summary>
	/// Sent to the hub with sendToClient; the hub posts messagePayload to targetUserEmail.
	/// </summary>
	public class SigRMessagePacket : SigRBase
	{
		public string targetUserEmail;
		public string sender;
		public string errorMessage;
	}

	/// <summary>
	/// Sent to the hub with sendDeliveryConfirmation; the hub posts messagePayload to senderEmail.
	/// </summary>
	public class SigRDeliveryPacket : SigRBase
	{
		public string senderEmail;

		public SigRDeliveryPacket(string senderEmail, List<string> androidDeviceID, List<string> iosDeviceID)
		{
			this.senderEmail = senderEmail;
			this.androidDeviceID = androidDeviceID;
			this.iosDeviceID = iosDeviceID;
		}
	}

	/// <summary>
	/// The device endpoints of a user, as registered with SNS.
	/// </summary>
	public class DeviceInfo
	{
		public HRResponse hrResponse = new HRResponse();
		public List<string> androidDeviceID = new List<string>();
		public List<string> iosDeviceID = new List<string>();
		public long userPrimaryKey;
		public string emailAddress;
	}

	/// <summary>
	/// A shared note as FCM data: serialises to {"data":{...}}, the form SNS hands to GCM/FCM.
	/// </summary>
	public class DRADERIOPush
	{
		public Dictionary<string, string> data = new Dictionary<string, string>();

		public DRADERIOPush(string fromUserEmail, string toUserEmail, string conversationKey, string footNotePK, string footNoteName, string action,
		                    int footNoteType, long toUserPK, long expirationDateTicks, string caption, string messageID)
		{
			data.Add("fromUserEmail", fromUserEmail);
			data.Add("toUserEmail", toUserEmail);
			data.Add("conversationKey", conversationKey);
			data.Add("footNotePK", footNotePK);
			data.Add("footNoteName", footNoteName);
			data.Add("action", action);
			data.Add("footNoteType", footNoteType.ToString());
			data.Add("toUserPK", toUserPK.ToString());
			data.Add("expirationDateTicks", expirationDateTicks.ToString());
			data.Add("caption", caption);
			data.Add("messageID", messageID);
		}
	}

	/// <summary>
	/// A status confirmation as FCM data: serialises to {"data":{...}} with action "DeliveryConfirmation".
	/// </summary>
	public class DRADERIOPushConfirmation
	{
		public Dictionary<string, string> data = new Dictionary<string, string>();

		public DRADERIOPushConfirmation(string senderEmail, string toUserEmail, string messageID, string footNotePK, int footNoteType, int statusType)
		{
			data.Add("senderEmail", senderEmail);
			data.Add("toUserEmail", toUserEmail);
			data.Add("messageID", messageID);
			data.Add("footNotePK", footNotePK);
			data.Add("footNoteType", footNoteType.ToString());
			data.Add("statusType", statusType.ToString());
			data.Add("action", "DeliveryConfirmation");
		}
	}

	/// <summary>
	/// The same confirmation as an APNS background payload: {"aps":{"content-available":1}, ...keys}.
	/// </summary>
	public class DRADERIOPushConfirmationAPNS
	{
		public Dictionary<string, int> aps = new Dictionary<string, int>();
		public string senderEmail;
		public string toUserEmail;
		public string messageID;
		public string footNotePK;
		public string footNoteType;
		public string statusType;
		public string action = "DeliveryConfirmation";

		public DRADERIOPushConfirmationAPNS(string senderEmail, string toUserEmail, string messageID, string footNotePK, int footNoteType, int statusType)
		{
			aps.Add("content-available", 1);
			this.senderEmail = senderEmail;
			this.toUserEmail = toUserEmail;
			this.messageID = messageID;
			this.footNotePK = footNotePK;
			this.footNoteType = footNoteType.ToString();
			this.statusType = statusType.ToString();
		}
	}
}
