/*
 * Keeps one static SignalR hub connection for the signed-in user and uses it to send notes to
 * other users and to return delivery statuses. When a hub invoke fails, it falls back to Amazon
 * SNS push to each of the target's Android and iOS endpoints. Incoming "postMessage" calls go to
 * sigRMessageHandler, which stores new pull notes and answers with a Delivered confirmation.
 * Incoming "postMessageConfirmation" calls go to sigRDeliveryConfirmation, which applies the
 * reported status to the local tables, the server and the views. signalRConnect must run before
 * any send, because every send invokes through the shared clientHubProxy.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using Amazon;
using Amazon.Runtime;
using Amazon.SimpleNotificationService;
using Amazon.SimpleNotificationService.Model;
using Android.App;
using DorlaFen.Droid;
using DorraVio;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Object = Java.Lang.Object;

namespace FFNHRLayer
{
	class SigR
	{
		/// <summary>
		/// Replaced on every signalRConnect. A null proxy or a stopped connection shows up as an
		/// exception in the senders, and that exception is what starts the push fallback.
		/// </summary>
		static IHubProxy clientHubProxy;
		/// <summary>
		/// Non-null from signalRConnect until signalRDisconnect clears it, even when Start failed.
		/// isSigRConnected tests only this reference, not the connection state.
		/// </summary>
		static HubConnection hubConnection;
		/// <summary>
		/// Sent as the "userName" query value and as the sender of outgoing packets. Only the first
		/// signalRConnect sets it, and it then lasts across reconnects until resetSigRUser clears
		/// it.
		/// </summary>
		static string sigRUser = null;
		/// <summary>
		/// Together with disconnectedTime, lets sigrStateChanged decide whether a new connection
		/// should resend notes.
		/// </summary>
		static bool everConnected = false;
		static DateTime disconnectedTime = DateTime.Now;

		/// <summary>
		/// Lets one processAlexaNote call run at a time.
		/// </summary>
		static SemaphoreSlim processAlexaPullLock = new SemaphoreSlim(1, 1);
		static object signalrConnectionLock = new object();

		/// <summary>
		/// Attributes for SNS publishes to iOS endpoints. The alert set goes with note pushes and
		/// the background set with delivery confirmations; the two differ only in push type.
		/// </summary>
		static Dictionary<string, MessageAttributeValue> messageAttributesAlert = new Dictionary<string, MessageAttributeValue>();
		static Dictionary<string, MessageAttributeValue> messageAttributesBackground = new Dictionary<string, MessageAttributeValue>();

		/// <summary>
		/// Runs once per process and fills both attribute sets with a TTL of "0", a push type and a
		/// topic. Every publish request then shares these same dictionaries.
		/// </summary>
		static SigR()
		{
			MessageAttributeValue stringType = new MessageAttributeValue{ DataType = "String", StringValue = "0"};
			messageAttributesAlert.Add("AWS.SNS.MOBILE.APNS.TTL", stringType);

			stringType = new MessageAttributeValue { DataType = "String", StringValue = "alert" };
			messageAttributesAlert.Add("AWS.SNS.MOBILE.APNS.PUSH_TYPE", stringType);

			stringType = new MessageAttributeValue { DataType = "String", StringValue = "com.evrolin.evrolin" };
			messageAttributesAlert.Add("AWS.SNS.MOBILE.APNS.TOPIC", stringType);

			stringType = new MessageAttributeValue { DataType = "String", StringValue = "0" };
			messageAttributesBackground.Add("AWS.SNS.MOBILE.APNS.TTL", stringType);

			stringType = new MessageAttributeValue { DataType = "String", StringValue = "background" };
			messageAttributesBackground.Add("AWS.SNS.MOBILE.APNS.PUSH_TYPE", stringType);

			stringType = new MessageAttributeValue { DataType = "String", StringValue = "com.evrolin.evrolin" };
			messageAttributesBackground.Add("AWS.SNS.MOBILE.APNS.TOPIC", stringType);
		}

		/// <summary>
		/// With the user cleared, the next signalRConnect reads the name from its argument instead
		/// of tearing down the current connection first.
		/// </summary>
		public static void resetSigRUser()
		{
			sigRUser = null;
		}

		public static void signalRPush(string targetUserEmail, string messagePayload)
		{
			try
			{
				// A payload addressed to the signed-in user goes straight to sigRMessageHandler
				// with no network trip.
				if (FFNDB.getUserEmail().Equals(targetUserEmail))
				{
					sigRMessageHandler(messagePayload);
					return;
				}
				// Other targets are served on a thread-pool task, so the caller returns at once
				// and any failure is swallowed.
				Task.Run(async () => { try { await signalRPushAsync(targetUserEmail, messagePayload); } catch (Exception) { } });
			}
			catch (Exception)
			{
			}
		}

		public static bool isSigRConnected()
		{
			if (hubConnection != null)
				return true;
			return false;
		}

		/// <summary>
		/// The packet is built only when the device lookup returns processingCode 0 and no hex.
		/// Without network, the packet records an error and is only logged, with no push. Any
		/// exception, from the lookup or from the invoke, sets push so the same payload goes out as
		/// an SNS alert.
		/// </summary>
		static async Task signalRPushAsync(string targetUserEmail, string messagePayload)
		{
			bool push = false;
			SigRMessagePacket sigRMessagePacket = null;
			try
			{
				// Blocks the pool thread on the lookup. GetResult rethrows the lookup's own
				// exception, which then lands in the catches below.
				DeviceInfo deviceInfo = API.getDeviceIDFromEmailAddress(targetUserEmail).GetAwaiter().GetResult();
				if (deviceInfo.hrResponse.processingCode == 0 && deviceInfo.hrResponse.hex == null)
				{
					sigRMessagePacket = new SigRMessagePacket();
					sigRMessagePacket.androidDeviceID = deviceInfo.androidDeviceID;
					sigRMessagePacket.iosDeviceID = deviceInfo.iosDeviceID;
					sigRMessagePacket.targetUserEmail = targetUserEmail;
					sigRMessagePacket.messagePayload = messagePayload;
					sigRMessagePacket.sender = sigRUser;
					if (Utilities.connected())
					{
						// Logged in UTC, formatted with the en-US culture on a 12-hour clock with
						// an AM/PM marker.
						Logging.logSigRMessageRequest(sigRMessagePacket, DateTime.UtcNow.ToString("MM/dd/yyyy hh:mm:ss.fff tt", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
						await clientHubProxy.Invoke("sendToClient", sigRMessagePacket);
					}
					else
					{
						sigRMessagePacket.errorMessage = "Trying To send message without network connectivity.";
						Logging.logSigRMessageRequest(sigRMessagePacket, DateTime.UtcNow.ToString("MM/dd/yyyy hh:mm:ss.fff tt", System.Globalization.CultureInfo.CreateSpecificCulture("en-US")));
					}
				}
			}
			catch (InvalidOperationException e)
			{
				push = true;
				Logging.logGeneralMessage(e.Message);
			}
			catch (Exception e)
			{
				push = true;
				Logging.logGeneralMessage(e.Message);
			}

			if (push)
			{
				//If push is turned on kick off push
				await performPushNotification(sigRMessagePacket, messageAttributesAlert);
			}
		}


		/// <summary>
		/// Publishes the payload with MessageStructure "json", so SNS reads it as an object keyed
		/// by platform, as built in constructConfirmationMessage. One request object is reused and
		/// only TargetArn changes per endpoint. Android endpoints go first, then iOS endpoints.
		/// </summary>
		static async Task performPushNotification(SigRBase sendPacket, Dictionary<string, MessageAttributeValue> messageAttributes)
		{
			AmazonSimpleNotificationServiceClient client = null;
			PublishRequest publishRequest;
			try
			{
				publishRequest = new PublishRequest();
				publishRequest.Message = sendPacket.messagePayload;
				publishRequest.MessageStructure = "json";
			}
			catch (Exception e)
			{
				// A null packet throws here, so nothing is published.
				return;
			}
			try
			{
				client = getSNSServiceClient();
				if (sendPacket.androidDeviceID != null)
				{
					foreach (string arn in sendPacket.androidDeviceID)
					{
						// TargetArn is overwritten for each endpoint, so a publish sends only to
						// the current ARN.
						publishRequest.TargetArn = arn;
						// One disabled or removed endpoint does not keep the push from the user's other devices.
						try { await client.PublishAsync(publishRequest); } catch (Exception e) { }
					}
				}
			}
			catch (EndpointDisabledException e)
			{
			}
			catch (PlatformApplicationDisabledException e)
			{
			}
			catch (Exception e)
			{
			}

			try
			{
				// Attributes are attached only after the Android loop, so Android publishes carry
				// none. Because the request is shared, every iOS publish from here on carries
				// them.
				publishRequest.MessageAttributes = messageAttributes;
				if (sendPacket.iosDeviceID != null)
				{
					foreach (string arn in sendPacket.iosDeviceID)
					{
						publishRequest.TargetArn = arn;
						// Each iOS publish fails on its own, like the Android ones, so the
						// remaining endpoints still get the push.
						try { await client.PublishAsync(publishRequest); } catch (Exception e) { }
					}
				}
			}
			catch (EndpointDisabledException e)
			{
			}
			catch (PlatformApplicationDisabledException e)
			{
			}
			catch (Exception e)
			{
			}
			finally
			{
				// Disposing only here, after both loops, keeps the one client usable for the
				// Android and iOS publishes.
				client?.Dispose();
			}
		}

		/// <summary>
		/// Builds a new client with fixed basic credentials in the US East 1 region on each call.
		/// The caller owns it and disposes it.
		/// </summary>
		static AmazonSimpleNotificationServiceClient getSNSServiceClient()
		{
			BasicAWSCredentials awsCreds = new BasicAWSCredentials("YOUR_AWS_ACCESS_KEY_ID", "YOUR_AWS_SECRET_ACCESS_KEY");
			return new AmazonSimpleNotificationServiceClient(awsCreds, RegionEndpoint.USEast1);
		}

		/// <summary>
		/// Only a first call reads currentUser. Once sigRUser is set, the argument is ignored and
		/// the old connection is torn down first, which is why RestartSignalR can pass null. The
		/// hub URL comes from DORLAFEN_HUB_URL, with a built-in fallback when it is unset.
		/// </summary>
		public static async Task signalRConnect(CurrentUser currentUser)
		{
			// Typed delegates pick the On overloads: the first two handlers get the raw message
			// string, the third a deserialized SigRMessagePacket.
			Action<string> onMessageSigR = sigRMessageHandler;
			Action<string> onMessageHubSigR = sigRDeliveryConfirmation;
			Action<SigRMessagePacket> sigRResponseHandler = responseHandlerSigR;

			if (sigRUser == null)
				sigRUser = currentUser.userName;
			else
				signalRDisconnect();

			Dictionary<string, string> queryString = new Dictionary<string, string>();
			queryString.Add("userName", sigRUser);

			hubConnection = new HubConnection(Environment.GetEnvironmentVariable("DORLAFEN_HUB_URL") ?? "http://hub.example:49535/signalr", queryString);
			// Closed triggers RestartSignalR, which loops until a reconnect goes through.
			// signalRDisconnect unhooks it before stopping, so a deliberate stop does not
			// reconnect.
			hubConnection.Closed += RestartSignalR;
			hubConnection.Error += Logging.logExtendedSigRMessage;
			hubConnection.StateChanged += sigrStateChanged;
      
			clientHubProxy = hubConnection.CreateHubProxy("MainHub");

			clientHubProxy.On("postMessage", onMessageSigR);
			clientHubProxy.On("postMessageConfirmation", onMessageHubSigR);
			clientHubProxy.On("sigRResponseHandler", sigRResponseHandler);

			// Start failures are swallowed, so this method returns normally even when no
			// connection was made, and hubConnection stays set.
			await Task.Run(async () =>
			{
				try
				{
					await hubConnection.Start();
				}
				catch (Exception e){}
			});
		}

		public static void signalRDisconnect()
		{
			try
			{
				// The three handlers are detached before Stop, so a deliberate Stop does not raise
				// Closed into RestartSignalR. Stop is skipped when the connection is already
				// Disconnected. Nulling the field makes isSigRConnected false, while
				// clientHubProxy keeps the old proxy.
				if (isSigRConnected())
				{
					hubConnection.Closed -= RestartSignalR;
					hubConnection.Error -= Logging.logExtendedSigRMessage;
					hubConnection.StateChanged -= sigrStateChanged;
					if (hubConnection.State != ConnectionState.Disconnected)
					{
						hubConnection.Stop();
					}
					hubConnection = null;
				}
			}
			catch (Exception e){}
		}

		static void sigrStateChanged(StateChange stateChangeObj)
		{
			// Resends notes on the first connection ever, or when the last drop was more than one
			// minute ago. For example, a drop at 10:00:00 followed by a reconnect at 10:00:45
			// skips the resend, while a reconnect at 10:01:30 resends.
			if (stateChangeObj.NewState == ConnectionState.Connected)
			{
				DateTime connectedTime = DateTime.Now;
				// TimeSpan.TicksPerMinute is 600,000,000 ticks, or 60 s at 100 ns per tick.
				if (!everConnected || (connectedTime.Ticks - disconnectedTime.Ticks > TimeSpan.TicksPerMinute))
				{
					everConnected = true;
					Task.Run(() => {try{new TaskResendNoteAlarm().ResendNote();}catch(Exception e){} });
				}
			}
			if (stateChangeObj.NewState == ConnectionState.Disconnected)
			{
				// Recorded for the next Connected transition to compare against.
				disconnectedTime = DateTime.Now;
			}
		}


		/// <summary>
		/// Declared async void so it fits the Closed event. It checks for network every 3 s and
		/// blocks the thread while it waits. Once the network is up, the loop ends as soon as
		/// signalRConnect returns without throwing; a failed Start inside that call does not count
		/// as throwing.
		/// </summary>
		static async void RestartSignalR()
		{
			while (true)
			{
				try
				{
					if (Utilities.connected())
					{
						await signalRConnect(null);
						break;
					}
				}
				catch (Exception e) { }
				System.Threading.Thread.Sleep(3000);  //  No SigR, no data
			}
		}

		/// <summary>
		/// A message that fails to parse or lacks a key throws, ends processing quietly, and is
		/// still logged at the end.
		/// </summary>
		static internal async void sigRMessageHandler(string jsonDRADERIOMessage)  //  This is the guts for SIGR IOS
		{
			NoteStatus noteStatus = null;
			SigRDeliveryPacket sigRDeliveryPacket = null;
			try
			{
				Dictionary<string, string> data = Utilities.deconstructNotificationMessage(jsonDRADERIOMessage);
				// The delivery packet exists only if the sender's device lookup succeeds. Without
				// it, no confirmation is sent, but the note is still stored.
				DeviceInfo deviceInfo = await API.getDeviceIDFromEmailAddress(data["fromUserEmail"]);
				if (deviceInfo.hrResponse.processingCode == 0 && deviceInfo.hrResponse.hex == null)
				{
					sigRDeliveryPacket = new SigRDeliveryPacket(data["fromUserEmail"], deviceInfo.androidDeviceID, deviceInfo.iosDeviceID);
				}

				// A note sent to oneself only queries the sender's participation status, then
				// falls through to be confirmed and stored like a new note.
				if(data["fromUserEmail"].Equals(data["toUserEmail"]))
				{
					FFNDB.getSenderParticipationStatus(data["footNotePK"]);
				} 
				else
				{
					// A note already in the active or pull table is a duplicate. It is confirmed
					// only while the server still shows Sent, and the early return skips storing
					// and logging.
					if (FFNDB.isNoteInActiveTable(data["footNotePK"]) || FFNDB.isNoteInPullTable(data["footNotePK"]))
					{
						if (sigRDeliveryPacket != null)
						{
							noteStatus = await API.getStatus(long.Parse(data["toUserPK"]), data["footNotePK"]);
							if (noteStatus.hrResponse.processingCode == 0 && noteStatus.hrResponse.hex == null
								&& noteStatus.statusType == (int)StatusTypes.Sent)    //  We'll avoid these calls when the youth has already confirmed the note.
							{
								// The server is moved to WaitingDelivered before the Delivered
								// confirmation goes out to the sender.
								await API.updateStatus(long.Parse(data["toUserPK"]), data["footNotePK"], StatusTypes.WaitingDelivered, true, true);
								sendDeliveryConfirmation(sigRDeliveryPacket, data["toUserEmail"], data["messageID"], 
														data["footNotePK"], int.Parse(data["footNoteType"]), (int)StatusTypes.Delivered);
							}
						}
						return;
					}
				}

				if (sigRDeliveryPacket != null)
				{
					sendDeliveryConfirmation(sigRDeliveryPacket, data["toUserEmail"], data["messageID"], 
					                         data["footNotePK"], int.Parse(data["footNoteType"]), (int)StatusTypes.Delivered);
				}

				// The note is stored before the background pull starts, so processPullNotes can
				// find it.
				FFNDB.storePullMessage(data);
				Task.Run(() =>
				{
					try
					{
						API.processPullNotes();
					}
					catch (Exception e) { }
				});
			}
			catch (Exception e)
			{
			}

			Logging.logSigRMessageProcess(jsonDRADERIOMessage);
		}


		static async Task<bool> processAlexaNote(Dictionary<string, string> data)
		{
			bool success = false;
			// Waits up to 7 s for the lock. On a timeout, nothing runs and the method returns
			// false.
			if (await processAlexaPullLock.WaitAsync(7000))
			{
				try
				{
					string footNotePK = data["footNotePK"];
					int alexaType = int.Parse(data["footNoteType"]);
					// Only a ZERO_USER_TYPE note not already active starts a conversation. Success
					// means startAlexaConversation returned a note and managing data was reloaded.
					if (!FFNDB.isNoteInActiveTable(footNotePK) && alexaType == (int)FootNoteType.ZERO_USER_TYPE)
					{
						Note note = await API.startAlexaConversation(data);
						if (note != null)
						{
							DataManager.LoadMyManagingData();
							success = true;
						}
					}
					else
					{
						// Not awaited, so the lock may be released before this update finishes.
						API.updateStatus(FFNDB.getUserPrimaryKey(), footNotePK, StatusTypes.WaitingDelivered, true, true);
					}
				}
				catch (Exception e) { }
				finally
				{ processAlexaPullLock.Release(); }
			}
			return success;
		}

		internal static void sendDeliveryConfirmation(SigRDeliveryPacket sigRDeliveryPacket, string toUserEmail, string messageID, 
		                                              string footNotePK, int footNoteType, int statusType)
		{
			try
			{
				// Fire-and-forget wrapper: the caller never waits, and errors that escape the
				// async method are swallowed here.
				_ = Task.Run(async () => { try { await sendDeliveryConfirmationAsync(sigRDeliveryPacket, toUserEmail, messageID, footNotePK, footNoteType, statusType); } catch(Exception e){} });

			}
			catch(Exception e) { }
		}

		internal static async Task sendDeliveryConfirmationAsync(SigRDeliveryPacket sigRDeliveryPacket, string toUserEmail, string messageID, 
		                                                        string footNotePK, int footNoteType, int statusType)
		{
			bool push = false;
		
			try
			{
				// The payload is stored on the packet itself, so the push fallback sends exactly
				// what the hub invoke would have sent.
				sigRDeliveryPacket.messagePayload = constructConfirmationMessage(sigRDeliveryPacket, toUserEmail, messageID, footNotePK, footNoteType, statusType);
				await clientHubProxy.Invoke("sendDeliveryConfirmation", sigRDeliveryPacket);
			}
			catch (InvalidOperationException e)
			{
				push = true;
			}
			catch (Exception e)
			{
				push = true;
			}
			finally
			{
				if (push)
				{
					// Any failure, even building the payload, pushes the packet with the
					// background attributes.
					await performPushNotification(sigRDeliveryPacket, messageAttributesBackground);
				}
			}
		}

		/// <summary>
		/// Builds the SNS message object keyed "GCM", "APNS" and "default". Each platform value is
		/// itself a serialized JSON string, giving doubly encoded JSON such as
		/// {"GCM":"{\"...\"}","APNS":"{\"...\"}","default":"Default Message."}.
		/// </summary>
		static string constructConfirmationMessage(SigRDeliveryPacket sigRDeliveryPacket, string toUserEmail, string messageID,
		                                           string footNotePK, int footNoteType, int statusType)
		{
			string androidMessage, apnsMessage, defaultMessage;
			DRADERIOPushConfirmation _draderioPushConfirmation = new DRADERIOPushConfirmation(sigRDeliveryPacket.senderEmail, toUserEmail, messageID, footNotePK, footNoteType, statusType);
			androidMessage = JsonConvert.SerializeObject(_draderioPushConfirmation);

			DRADERIOPushConfirmationAPNS _draderioPushConfirmationAPNS = new DRADERIOPushConfirmationAPNS(sigRDeliveryPacket.senderEmail, toUserEmail, messageID, footNotePK, footNoteType, statusType);
			apnsMessage = JsonConvert.SerializeObject(_draderioPushConfirmationAPNS);

			defaultMessage = "Default Message.";

			JObject master = new JObject();
			master.Add("GCM", androidMessage);
			master.Add("APNS", apnsMessage);
			master.Add("default", defaultMessage);
			return master.ToString();
		}

		//Don't know why, but the iOS device will not call the message handler unless it has a response handler.
		public static async void responseHandlerSigR(SigRMessagePacket sigRMessagePacket)
		{
		}

		static internal async void sigRDeliveryConfirmation(string jsonDRADERIOMessage)  //  This is the guts for SIGR ANDROID, and it handles statuses for both.
		{
			try
			{
				Dictionary<string, string> data = Utilities.deconstructConfirmationMessage(jsonDRADERIOMessage);
				if (FFNDB.isNoteInActiveTable(data["footNotePK"]))
				{
					int status = int.Parse(data["statusType"]);
					// The status is passed through this conversion before every comparison below.
					status = API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(status);
					processTheVariousStatuses(status, data);
					// For a note in the active table, the general statuses are applied first.
					// Deleted then removes the conversation locally and reports Deleted.
					// AcceptedBySender accepts the note locally, with a timestamp, and refreshes
					// the lists and badge.
					if (status == (int)StatusTypes.Deleted || status == (int)StatusTypes.AcceptedBySender)
					{
						if (status == (int)StatusTypes.Deleted)
						{
							terminateTheConversation(data["footNotePK"]);
							API.updateStatus(FFNDB.getUserPrimaryKey(), data["footNotePK"], (StatusTypes)status, true, false);
						}
						if (status == (int)StatusTypes.AcceptedBySender)  //  This  allows sender to accept the note on behalf of their youth.
						{
							// The server accepts the conversation key on a background task, while
							// the local tables are updated right away without waiting for it.
							_ = Task.Run(() => { try { API.acceptNoteConversationKey(FFNDB.getNoteConversationKeyFromPK(data["footNotePK"])); } catch (Exception e) { } });
							FFNDB.updateActiveNoteAcceptStatus(StatusTypes.Accepted, data["footNotePK"]);
							FFNDB.updateActiveNoteStatusPK((int)StatusTypes.Accepted, data["footNotePK"], FFNDB.getUserPrimaryKey(), DateTime.UtcNow);
							DataManager.LoadMyTaskAndMyCompletedData();
							Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(global::Android.App.Application.Context);
						}
					}
					// Reset sets the accept status back to Accepted and refreshes the task and
					// completed lists.
					if (status == (int)StatusTypes.Reset)  //  The author sent the completed note back to this recipient: it is being done again.
					{
						FFNDB.updateActiveNoteAcceptStatus(StatusTypes.Accepted, data["footNotePK"]);
						DataManager.LoadMyTaskAndMyCompletedData();
					}
				}
				else
				{
					int status = int.Parse(data["statusType"]);
					status = API.convertWaitingDeliveredUnconfiredStatusToWaitingDelivered(status);
					// For a note not in the active table, Deleted, AcceptedBySender or any message
					// whose sender is the current user ends the conversation.
					if (status == (int)StatusTypes.Deleted || status == (int)StatusTypes.AcceptedBySender || data["senderEmail"].Equals(Utils.currentUser.userName))
					{
						terminateTheConversation(data["footNotePK"]);
						// Whichever condition led here, Deleted is the status reported to the
						// server.
						status = (int)StatusTypes.Deleted;
						API.updateStatus(FFNDB.getUserPrimaryKey(), data["footNotePK"], (StatusTypes)status, true, false);
						if (!data["toUserEmail"].Equals(data["senderEmail"]))  //  TO and _SENDER are equal when /deleteFootNote cancels the note.
						{                                            //  In that case we cancel the note for the sender.
							// The recipient's own status is also set to Deleted, but only when
							// their public info lookup returns processingCode 0 with no hex.
							CurrentUser toInfo = await API.getUserPublicInfo(data["toUserEmail"]);
							if (toInfo.hrResponse.processingCode == 0 && toInfo.hrResponse.hex == null)
							{
								API.updateStatus(toInfo.userPrimaryKey, data["footNotePK"], (StatusTypes)status, true, false);
							}
						}
					}
					else if(status == (int)StatusTypes.Delivered && data["toUserEmail"].Equals(data["senderEmail"]))  //  This comes when the note completion is undone.
					{
						// Unlike the other updates here, this one passes false for the first flag.
						API.updateStatus(FFNDB.getUserPrimaryKey(), data["footNotePK"], (StatusTypes)status, false, false);
					}
					else
					{
						processTheVariousStatuses(status, data);
					}
				}
				// Redraws the managing view after every branch, though an exception anywhere above
				// skips the redraw.
				MyPagerAdapterDRADERIO.redrawManagingTasksView();
			}
			catch (Exception e) { }
		}

		/// <summary>
		/// Acts only on the ten listed statuses and ignores the rest. A status row user key of 0
		/// means no row exists yet, so one is built from server data. A key of -1 means the
		/// recipient lookup failed.
		/// </summary>
		static void processTheVariousStatuses(int status, Dictionary<string, string> data)
		{
			switch (status)
			{
				case (int)StatusTypes.Delivered:
				case (int)StatusTypes.Viewed:
				case (int)StatusTypes.Accepted:
				case (int)StatusTypes.Rejected:
				case (int)StatusTypes.OptedOut:
				case (int)StatusTypes.Completed:
				case (int)StatusTypes.Paused:
				case (int)StatusTypes.Blocked:
				case (int)StatusTypes.Unblocked:
				case (int)StatusTypes.UserCheck:
					string footNotePK = data["footNotePK"];
					string toUserEmail = data["toUserEmail"];
					long statusUserPK = FFNDB.getUserPKFromActiveNoteDeliveryStatus(footNotePK, toUserEmail);
					bool shouldCheckToVerifyYouthLocationEnabled = false;
					if (statusUserPK == 0)
					{
						statusUserPK = loadActiveNoteDeliveryStatusTableWithUser(data).GetAwaiter().GetResult();
					}
					// With a usable key, the server is updated and the local status is then read
					// back from it, both blocking this thread. The server gets the raw statusType
					// from the message, while the read-back uses the converted status.
					if (statusUserPK != 0 && statusUserPK != -1)
					{
						// The server holds this status before it is read back into the local store.
						API.updateStatus(statusUserPK, footNotePK, (StatusTypes)int.Parse(data["statusType"]), 
						                 shouldCheckToVerifyYouthLocationEnabled, false).GetAwaiter().GetResult();
						API.setLocalDeliveryStatusFromServerData(status, statusUserPK, footNotePK).GetAwaiter().GetResult();
					}
					else
					{
						try
						{
							// When there is no usable key and the current user is the sender, the
							// server status record is deleted in the background.
							if (statusUserPK != -1 && Utils.currentUser.userName.Equals(data["senderEmail"]))
							{
								NameValueCollection deleteParams = new NameValueCollection();
								// The key is the note key followed by the user key, so note "7"
								// and user 42 give "742".
								deleteParams.Add("userFKNoteFKKey", footNotePK + Utils.currentUser.userPrimaryKey.ToString());
								Task.Run(async () => { try { await HotRiot.getHotRiotInstance.submitKeyDeleteRecord("status", deleteParams); } catch (Exception e) { } });
							}
						}
						catch (Exception e) { }
					}
					break;
				default:
					break;
			}
		}

		static async Task<long> loadActiveNoteDeliveryStatusTableWithUser(Dictionary<string, string> data)
		{
			// Returns the status row's key after inserting that row when the note exists locally.
			// It returns the recipient's own key when the note is not local, and -1 when the
			// recipient lookup fails.
			long usePK = 0;
			CurrentUser toUser = await API.getUserPublicInfo(data["toUserEmail"]);
			if (toUser.hrResponse.processingCode == 0 && toUser.hrResponse.hex == null)
			{
				Note note = FFNDB.getNoteFromPrimaryKey(data["footNotePK"]);
				if (note != null)
				{
					FFNDB.insertActiveNoteStatus(note, toUser, (StatusTypes)int.Parse(data["statusType"])); 
					usePK = FFNDB.getUserPKFromActiveNoteDeliveryStatus(data["footNotePK"], data["toUserEmail"]);
				}
				else
				{
					usePK = toUser.userPrimaryKey;
				}
			}
			else
			{
				usePK = -1;
			}
			return usePK;
		}


		static void terminateAllExpiredCompletedConversations()
		{
			try
			{
				// Checks every completed note against the expiry rule in
				// shouldTerminateExpiredCompletedConversation.
				int completedCount = DataManager.getMyCompletedDataCount();
				// From the end: a termination reloads the completed list without that note, which moves only the notes after it.
				for (int index = completedCount - 1; index >= 0; index--)
				{
					shouldTerminateExpiredCompletedConversation(DataManager.getMyData(StatusTypes.Completed, index).footNotePrimaryKey);
				}
			}
			catch (Exception e) { }
		}

		/*
		Used to auto-terminate notes when a youth leaves them in completion state for a day and a half.
		*/
		public static bool shouldTerminateExpiredCompletedConversation(string footNotePrimaryKey)
		{
			// A note expires 36 hours, or 1 day 12 hours, after its acceptDateTicks, compared
			// against local DateTime.Now. For example, a note accepted at 08:00 expires after
			// 20:00 the next day. True is returned only when termination ran without throwing, and
			// the server update is not awaited.
			bool autoTerminated = false;
			try
			{
				NoteAcceptStatus acceptStatus = FFNDB.getActiveNoteAcceptStatus(footNotePrimaryKey);
				TimeSpan lifeSpan = new TimeSpan(1, 12, 0, 0);
				if (acceptStatus.acceptDateTicks + lifeSpan.Ticks < DateTime.Now.Ticks)
				{
					terminateTheConversation(footNotePrimaryKey);
					API.updateStatus(FFNDB.getUserPrimaryKey(), footNotePrimaryKey, StatusTypes.Terminated, true, true);
					autoTerminated = true;
				}
			}
			catch (Exception e) { }

			return autoTerminated;
		}

		static void terminateTheConversation(string footNotePK)
		{
			// An unknown note key does nothing.
			Note note = FFNDB.getNoteFromPrimaryKey(footNotePK);
			if (note != null)
			{
				// The accept status is read before the delete, so the list to reload is chosen
				// from the note's state as it stood.
				NoteAcceptStatus acceptStatus = FFNDB.getActiveNoteAcceptStatus(note.footNotePrimaryKey);
				FFNDB.deleteActiveConversation(note.conversationKey);
				// The notification id is the conversation key's hash code.
				Notifications.clearNotification(note.conversationKey.GetHashCode());
				// Reloads only the list that held the note: pending for WaitingDelivered or
				// Viewed, tasks for Accepted, Paused or Blocked, completed for Completed. Any
				// other status reloads nothing.
				if (acceptStatus.acceptStatusValue == StatusTypes.WaitingDelivered || acceptStatus.acceptStatusValue == StatusTypes.Viewed)
					DataManager.LoadMyPendingData();
				else if (acceptStatus.acceptStatusValue == StatusTypes.Accepted || acceptStatus.acceptStatusValue == StatusTypes.Paused || acceptStatus.acceptStatusValue == StatusTypes.Blocked)
					DataManager.LoadMyTaskData();
				else if (acceptStatus.acceptStatusValue == StatusTypes.Completed)
					DataManager.LoadMyCompletedData();
				// The badge is refreshed after every termination, whichever list was reloaded.
				Xamarin.ShortcutBadger.ShortcutBadger.SetBadge(global::Android.App.Application.Context);
			}
		}
	}
}
