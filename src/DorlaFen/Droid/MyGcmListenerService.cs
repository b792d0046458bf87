/*
 * Takes incoming Firebase data messages and routes them by their action value. A note share or a
 * delivery confirmation is each rebuilt into a push object, serialized to JSON, wrapped under a
 * GCM key, and passed to the matching SigR handler. A message with no action, or with any other
 * action, is dropped.
 */
using System.Collections.Generic;
using Android.App;
using Firebase.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DorlaFen.Droid
{

    [Service]
    [IntentFilter(new string[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyGcmListenerService : FirebaseMessagingService
    {
        public override void OnMessageReceived(RemoteMessage message)
        {
            var data = message.Data;
			string dataType;
			// TryGetValue leaves dataType null when the key is missing, and the check below then
			// skips the message.
			data.TryGetValue("action", out dataType);
			if(dataType != null)
			{
                if(dataType.Equals("shareNote"))
                    processNoteShare(data);

                if (dataType.Equals("DeliveryConfirmation"))
                    processDeliveryConfirmation(data);
			}
        }

		private void processDeliveryConfirmation(IDictionary<string, string> data)
		{
            string senderEmail;
			string toUserEmail;
			string messageID;
			string shareItemPkStr;

			string footNoteTypeStr;


			data.TryGetValue("senderEmail", out senderEmail);
			data.TryGetValue("toUserEmail", out toUserEmail);
			data.TryGetValue("messageID", out messageID);
			data.TryGetValue("footNotePK", out shareItemPkStr);
			data.TryGetValue("footNoteType", out footNoteTypeStr);
			// int.Parse throws when the field is missing or not numeric, which stops processing of
			// this message.
			int footNoteType = int.Parse(footNoteTypeStr);

			// The statusType text is read into the same variable, after the footnote type has
			// already been parsed from it.
			data.TryGetValue("statusType", out footNoteTypeStr);
			int statusType = int.Parse(footNoteTypeStr);

            JObject confirmationPayload = new JObject();
            // The confirmation object is serialized first, then stored as a string value. The
            // payload therefore looks like {"GCM":"{\"...\":...}"}, with JSON nested inside a
            // string.
            string confirmationJson = JsonConvert.SerializeObject(new FFNHRLayer.DRADERIOPushConfirmation(senderEmail,toUserEmail, messageID, shareItemPkStr, footNoteType, statusType));
            confirmationPayload.Add("GCM", confirmationJson);
			
            FFNHRLayer.SigR.sigRDeliveryConfirmation(confirmationPayload.ToString());
        }

		void processNoteShare(IDictionary<string, string> data)
		{
            string email_fromuser;
            string toUserKeyStr;
			string email_touser;
			string conversationKeyStr;
			string shareItemPkStr;
			string shareItemName;
			string messageID;
			string action;
			string footNoteTypeStr;
			string expirationDateTicksStr;
			string caption;

			data.TryGetValue("fromUserEmail", out email_fromuser);
			data.TryGetValue("toUserPK", out toUserKeyStr);
			// long.Parse throws when toUserPK is missing or not numeric, so no share is dispatched
			// in that case.
			long toUserKey = long.Parse(toUserKeyStr);
			data.TryGetValue("toUserEmail", out email_touser);
			data.TryGetValue("conversationKey", out conversationKeyStr);
			data.TryGetValue("footNotePK", out shareItemPkStr);
			data.TryGetValue("footNoteName", out shareItemName);

			data.TryGetValue("messageID", out messageID);
			data.TryGetValue("action", out action);
			data.TryGetValue("footNoteType", out footNoteTypeStr);
			int footNoteType 	= int.Parse(footNoteTypeStr);

			data.TryGetValue("expirationDateTicks", out expirationDateTicksStr);
			// The expiration is passed on as a raw tick count, not converted to a date here.
			long ticks = long.Parse(expirationDateTicksStr);
			data.TryGetValue("caption", out caption);

			// The pager adapter's new-note handler is attached before the payload is handed to the
			// message handler.
			FFNHRLayer.API.attachNoteReadyEvent(MyPagerAdapterDRADERIO.NewNoteHandler);

            JObject payload = new JObject();
            string json = JsonConvert.SerializeObject(new FFNHRLayer.DRADERIOPush(email_fromuser, email_touser, conversationKeyStr, shareItemPkStr, shareItemName, action, footNoteType, toUserKey, ticks, caption, messageID));
            payload.Add("GCM", json);

            FFNHRLayer.SigR.sigRMessageHandler(payload.ToString());
        }
    }
}
