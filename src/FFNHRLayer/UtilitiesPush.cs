using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.Content;
using Android.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace FFNHRLayer
{
	/// <summary>
	/// The Utilities members that build, share and read back the live/push messages.
	/// </summary>
	public static partial class Utilities
	{
		public static bool connected()
		{
			ConnectivityManager connectivityManager = (ConnectivityManager)global::Android.App.Application.Context.GetSystemService(Context.ConnectivityService);
			NetworkInfo networkInfo = connectivityManager.ActiveNetworkInfo;
			return networkInfo != null && networkInfo.IsConnected;
		}

		// Sends the note to every recipient in the status list; true means it could not be sent.
		public static async Task<bool> shareNote(string fromUserEmail, List<UserStatus> userStatusList, Note note)
		{
			if (!connected())
			{
				return true;
			}
			try
			{
				foreach (UserStatus userStatus in userStatusList)
				{
					string jsonString;
					// A recipient still waiting to be sent to is marked in transit on the server before the note
					// goes out, so its getMyWaitingInTransitNotes finds a note it missed and its Delivered comes after.
					if (userStatus.status == (int)StatusTypes.WaitingSending)
					{
						NoteStatus noteStatus = await API.updateStatus(userStatus.draderioUserFK, note.footNotePrimaryKey, StatusTypes.WaitingInTransit, true);
						if (noteStatus.hrResponse.processingCode != 0 || noteStatus.hrResponse.hex != null)
						{
							return true;
						}
					}
					SigR.signalRPush(userStatus.userName, constructNotificationMessage(fromUserEmail, userStatus.userName, note, "shareNote", userStatus.draderioUserFK, out jsonString));
				}
			}
			catch (Exception)
			{
				return true;
			}
			return false;
		}

		// The {"GCM": "{\"data\":{...}}", "default": ...} message SigR posts over the hub or publishes to SNS.
		public static string constructNotificationMessage(string fromUserEmail, string toUserEmail, Note note, string action, long toUserPK, out string jsonString)
		{
			DRADERIOPush draderioPush = new DRADERIOPush(fromUserEmail, toUserEmail, note.conversationKey, note.footNotePrimaryKey, note.footNoteName, action,
			                                             note.footNoteType, toUserPK, note.expirationDate.Ticks, note.caption, GetUniqueKey(messageIDLength, false));
			jsonString = JsonConvert.SerializeObject(draderioPush);

			JObject master = new JObject();
			master.Add("GCM", jsonString);
			master.Add("default", "Default Message.");
			return master.ToString();
		}

		public static Dictionary<string, string> deconstructNotificationMessage(string jsonDRADERIOMessage)
		{
			JObject master = JObject.Parse(jsonDRADERIOMessage);
			return JObject.Parse((string)master["GCM"])["data"].ToObject<Dictionary<string, string>>();
		}

		public static Dictionary<string, string> deconstructConfirmationMessage(string jsonDRADERIOMessage)
		{
			JObject master = JObject.Parse(jsonDRADERIOMessage);
			return JObject.Parse((string)master["GCM"])["data"].ToObject<Dictionary<string, string>>();
		}
	}
}
