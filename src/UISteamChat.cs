/*
 * Shows lobby chat as sliding message rows drawn from a fixed pool of MessagesRoot children. Text
 * from SteamLobby's chat callback, send failures, hints and Add goes into ChatMessageWaiting.
 * Update releases at most one message every 0.4 seconds into slot 0 and pushes older rows up,
 * evicting the oldest when no row is free. It slides each row out after MessageDisplayDuration and
 * returns it to the pool. Return sends the input field's text, and the field closes a frame later
 * through IsExitingEdit.
 */
using System.Collections.Generic;
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
public class UISteamChat : SingletonMonoBehaviour<UISteamChat>
{
    public GameObject Root;

    public RectTransform MessagesRoot;

    public TMP_InputField InputField;
   
    public float HiddenPosX = -1900;
    public float FirstMessagePosY = -1732;
    public float DistanceBetweenMessages = 136;

    public float MessageDisplayDuration = 10;

    public float InSpeed = 4;
    public float OutSpeed = 2;

    //treat 0 as bottom most, and last as oldest
    //after it does hidden anim, it is put in available pool
    public List<MessageDisplayer> DisplayedMessages = new List<MessageDisplayer>();
    /// <summary>
    /// Idle rows parked at the hidden position; each row sits either here or in DisplayedMessages,
    /// moved by Update and ResetMessageDisplayer.
    /// </summary>
    public Queue<MessageDisplayer> AvailableMessageDisplayers = new Queue<MessageDisplayer>();

    public Queue<string> ChatMessageWaiting = new Queue<string>();

    object ChatLockObject = new object();

    [Header("Debug")]
    public bool IsExitingEdit;
    public float TimeToShowNextMessage;

    void Start()
    {
        Root.SetActive(true);
        InputField.gameObject.SetActive(false);

        for (int i = 0; i < MessagesRoot.childCount; i++)
        {
            var displayedMessage = new MessageDisplayer();
            displayedMessage.Root = MessagesRoot.GetChild(i).GetComponent<RectTransform>();
            displayedMessage.Text = displayedMessage.Root.GetComponentInChildren<TMP_Text>();
            // Rows start off-screen at the first message's height, so new ones slide in from the
            // side.
            displayedMessage.Root.anchoredPosition = new Vector2(HiddenPosX, FirstMessagePosY);
            AvailableMessageDisplayers.Enqueue(displayedMessage);
        }

        SteamLobby.Instance.OnChatMessageReceived += OnChatReceived;
    }

    void Update()
    { 
        if (ChatMessageWaiting.Count > 0)
        {
            if (Time.time > TimeToShowNextMessage)
            {
                // Throttles release: with three messages queued, they appear about 0.4 s apart.
                TimeToShowNextMessage = Time.time + 0.4f;

                string message = ChatMessageWaiting.Dequeue();
                // When every row is on screen, the last entry in DisplayedMessages, the oldest, is
                // recycled at once with no slide-out.
                if (AvailableMessageDisplayers.Count == 0) //remove last message (no ui scrolling, just forced removal)
                {
                    var oldestMessage = DisplayedMessages[DisplayedMessages.Count - 1];
                    ResetMessageDisplayer(oldestMessage);
                }

                var messageDisplayer = AvailableMessageDisplayers.Dequeue();
                messageDisplayer.Text.text = message;
                messageDisplayer.TimeToAutoHide = Time.time + MessageDisplayDuration;
                // The newest goes to index 0, so every older row's index, and with it its target
                // height, grows by one.
                DisplayedMessages.Insert(0, messageDisplayer);
            }
        }

        for (int i = 0; i < DisplayedMessages.Count; i++)
        {
            var displayedMessage = DisplayedMessages[i];
            var targetPos = displayedMessage.Root.anchoredPosition;

            if (Time.time > displayedMessage.TimeToAutoHide)
            {
                targetPos.x = HiddenPosX;
                displayedMessage.Root.anchoredPosition = Vector2.Lerp(displayedMessage.Root.anchoredPosition, targetPos, Time.deltaTime * OutSpeed);

                // Once the row is within half a unit of the hidden position, it is recycled.
                if (Vector2.Distance(displayedMessage.Root.anchoredPosition, targetPos) < 0.5f)
                {
                    ResetMessageDisplayer(displayedMessage);
                    // ResetMessageDisplayer removed this row, shifting the next one into index i,
                    // so i steps back to avoid skipping it.
                    i--;
                }
            }
            else
            {
                targetPos.x = 0;
                // Rows stack upward: with the defaults, index 0 aims at y -1732 and index 2 at
                // -1732 + 2·136 = -1460.
                targetPos.y = FirstMessagePosY + i * DistanceBetweenMessages;
                displayedMessage.Root.anchoredPosition = Vector2.Lerp(displayedMessage.Root.anchoredPosition, targetPos, Time.deltaTime * InSpeed);
            }
        }

       //bug if we do in one frame, not sure but it seems that it toggles right back into edit, had to do over 2 frames
        if (IsExitingEdit)
        {
            IsExitingEdit = false;
            ToggleInputField(false);
        }

        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (InputField.gameObject.activeSelf)
            {
                // The flag is set before sending so the field closes on the next frame's check.
                IsExitingEdit = true;
                SendText();
            }
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (SteamLobby.Instance != null)
            SteamLobby.Instance.OnChatMessageReceived -= OnChatReceived;
    }

    void ResetMessageDisplayer(MessageDisplayer m)
    {
        m.Root.anchoredPosition = new Vector2(HiddenPosX, FirstMessagePosY);
        AvailableMessageDisplayers.Enqueue(m);
        DisplayedMessages.Remove(m);
    }

    void SendText()
    {
        string text = InputField.text;
        if (!string.IsNullOrEmpty(text))
        {
            // Sends to the lobby under the local user's id; if sending fails, a red notice is
            // shown locally.
            bool failed = !SteamLobby.Instance.SendChat(SteamLobbyMessageId.Chat, text, SteamUser.GetSteamID());
            if (failed)
                ChatMessageWaiting.Enqueue($"<color=\"red\">Failed to send message</color>");
        }
    }

    public bool IsVisible()
    {
        return Root.activeSelf && InputField.gameObject.activeSelf;
    }

    public void ToggleInputField(bool value = true)
    {
        // Clears any leftover draft, whether the field is opening or closing.
        InputField.text = ""; 

        if (value)
        {
            if (SteamLobby.Instance.IsInLobby())
            {
                InputField.gameObject.SetActive(true);
                EventSystem.current.SetSelectedGameObject(InputField.gameObject); //activates text field
                InputField.ActivateInputField();
            }
            else
                ChatMessageWaiting.Enqueue("Create lobby to start chat. Press Esc - Menu - Multiplayer - Create Lobby");
        }
        else
        {
            InputField.gameObject.SetActive(false);
            EventSystem.current.SetSelectedGameObject(null);
        }
    }

    public void OnDeselectInputField()
    {
        IsExitingEdit = true;
    }

    public void Add(string message)
    {
        ChatMessageWaiting.Enqueue(message);
    }

    void OnChatReceived(LobbyChatMsg_t msg)
    {
        // Incoming chat is dropped while the lobby screen is visible.
        if (UISteamLobby.Instance.IsVisible()) return;

        lock (ChatLockObject)
        {
            // Only plain chat entries are handled; other entry types are ignored.
            if (msg.m_eChatEntryType != (uint)EChatEntryType.k_EChatEntryTypeChatMsg) return;

            bool result = SteamLobby.Instance.GetChat(msg.m_iChatID, out CSteamID senderId, out string text, out SteamLobbyMessageId messageId, out CSteamID receiverId);

            if (result)
            {
                SteamUserManagement.SteamUserData sender = SteamUserManagement.Instance.GetUser(senderId);
                SteamUserManagement.SteamUserData receiver = SteamUserManagement.Instance.GetUser(receiverId);

                switch (messageId)
                {
                    case SteamLobbyMessageId.Chat:

                        // Your own messages are blue and others green; a sender not found by
                        // SteamUserManagement shows as "Unknown User".
                        string senderText = $"<color=\"green\">{sender?.PersonaName}</color>: {text}";
                        if (senderId == SteamUser.GetSteamID())
                            senderText = $"<color=\"blue\">{sender?.PersonaName}</color>: {text}";

                        if (sender != null) 
                            ChatMessageWaiting.Enqueue(senderText);
                        else
                            ChatMessageWaiting.Enqueue($"Unknown User: {text}");
                        break;
                }
            }
            else
                Debug.LogWarning("FAILED TO GET TEXT ENTRY FOR CHAT");
        }
    }

    //used for when creating message
    [System.Serializable]
    public class MessageDisplayer
    {
        public RectTransform Root;
        public TMP_Text Text;
        public float TimeToAutoHide;
        public Vector2 TargetPosition;
    }
}
