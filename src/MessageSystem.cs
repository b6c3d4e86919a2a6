/*
 * Shows queued floating text messages above target transforms, using a fixed pool of displayer
 * objects. AddMessageToQueue enqueues a message and cancels an identical one already showing on
 * the same target. Update dequeues at most one message per frame once MinDelayBetweenMessages has
 * passed, a displayer is free, and the new message's box would not overlap any showing one.
 * DisplayCharacterMessage takes a pooled displayer, makes it follow the target and starts a
 * coroutine that tweens it in, holds it, tweens it out and returns it to the pool. All tweens
 * share TweenId, so StopAllMessages can kill them along with the coroutines and the queue.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class MessageData
{
    public string Message;
    public Transform TargetRef;

    public MessageData() { }
    public MessageData(string message, Transform targetRef)
    {
        Message = message;
        TargetRef = targetRef;
    }
}

public class MessageSystem : SingletonMonoBehaviour<MessageSystem>
{
    public float InDuration = 0.6f;
    public float OutDuration = 0.35f;
    public float DisplayDuration = 1.5f;
    /// <summary>
    /// This is the resting local position of the displayer's first child. The message enters from
    /// this minus InOutOffsetFromDisplayPosition and leaves toward this plus it. With the defaults
    /// it rises from y 6.5 to 8.5 and exits toward 10.5.
    /// </summary>
    public Vector2 DisplayPositionRelativeToCharacter = new Vector2(0, 8.5f);
    public Vector2 InOutOffsetFromDisplayPosition = new Vector2(0, 2);

    /// <summary>
    /// This is the pool of free displayers. A displayer is either here or referenced by an
    /// ActiveMessageRoutine while it shows a message.
    /// </summary>
    public List<GameObject> AvailableMessageDisplayers = new List<GameObject>();

    public float MinDelayBetweenMessages = 0.7f;

    /// <summary>
    /// Only the size is used, since collision boxes get their own centers.
    /// </summary>
    public Bounds MessageDisplayerBounds;

    public Queue<MessageData> PendingCharacterMessages = new Queue<MessageData>();

    #region Runtime Data

    public List<ActiveMessageRoutine> ActiveMessageRoutines = new List<ActiveMessageRoutine>();

    public class ActiveMessageRoutine
    {
        public GameObject Displayer;
        public Coroutine Coroutine;
        public MessageData MessageData;
    }


    [Header("Debug")]
    public int TweenId;
    public float TimeSinceLastMessage;

    #endregion Runtime Data

    void Start()
    {
        // The instance ID is unique per object, so the shared tween id marks only this system's
        // tweens.
        TweenId = GetInstanceID();

        foreach (var displayer in AvailableMessageDisplayers)
        {
            displayer.SetActive(false);
        }
    }

    void Update()
    {
        TimeSinceLastMessage += Time.deltaTime;
        // Only the front message is tested. If its box collides, every message behind it waits
        // too.
        if(TimeSinceLastMessage > MinDelayBetweenMessages && PendingCharacterMessages.Count > 0 && AvailableMessageDisplayers.Count > 0
            && HasEnoughSpaceToDisplayTheNextMessage(AvailableMessageDisplayers[0], PendingCharacterMessages.Peek()))
        {
            TimeSinceLastMessage = 0.0f;
            DisplayCharacterMessage(PendingCharacterMessages.Dequeue());
        }
    }

    public void AddMessageToQueue(MessageData msg)
    {
        //Check if we have any active routines pointing to the same Target, and if we do we stop the old coroutine
        //We override the message since we are triggering a new one pointing to the same message.
        for(int i = 0; i < ActiveMessageRoutines.Count; i ++)
        {
            ActiveMessageRoutine activeMessageRoutine = ActiveMessageRoutines[i];
            // A match needs both the same target and the same text. Different text for the same
            // target is simply queued.
            if(activeMessageRoutine.MessageData.TargetRef == msg.TargetRef && activeMessageRoutine.MessageData.Message == msg.Message)
            {
                activeMessageRoutine.Displayer.SetActive(false);
                AvailableMessageDisplayers.Add(activeMessageRoutine.Displayer);
                // The displayer goes back to the pool at once and its coroutine is stopped, so
                // that coroutine cannot add the displayer back a second time later.
                StopCoroutine(activeMessageRoutine.Coroutine);
                ActiveMessageRoutines.RemoveAt(i);
                // At most one routine is cancelled, and breaking right after RemoveAt keeps the
                // loop indices valid.
                break;
            }
        }

        PendingCharacterMessages.Enqueue(msg);

    }

    public void StopAllMessages()
    {
        if(DOTween.IsTweening(TweenId)) { DOTween.Kill(TweenId); }

        foreach(var activeMessageRoutine in ActiveMessageRoutines)
        {
            activeMessageRoutine.Displayer.SetActive(false);
            AvailableMessageDisplayers.Add(activeMessageRoutine.Displayer);
            StopCoroutine(activeMessageRoutine.Coroutine);
        }
        // Clearing happens after the loop because a List cannot change while foreach enumerates
        // it.
        ActiveMessageRoutines.Clear();
        PendingCharacterMessages.Clear();
    }

    void DisplayCharacterMessage(MessageData messageData)
    {
        //We pop the first available MessageDisplayer
        GameObject messageDisplayer = AvailableMessageDisplayers[0];
        AvailableMessageDisplayers.RemoveAt(0);
        messageDisplayer.SetActive(true);
        
        //Update the message displayer so that it's following the character who You are referring to in this message.
        TransformFollower transformFollower = messageDisplayer.GetComponent<TransformFollower>();
        transformFollower.SetTarget(messageData.TargetRef);

        //Update the Message's message value so that it correctly represents the message's string
        TMP_Text text = messageDisplayer.GetComponentInChildren<TMP_Text>();
        text.text = messageData.Message;
        text.font = LocalizationController.Instance.GetFontForCurrentLanguage(FontType.Secondary);

        

        //Setup the coroutine data. It is used to keep track of it while displaying the message
        ActiveMessageRoutine activeMessageRoutine = new ActiveMessageRoutine();
        activeMessageRoutine.Displayer = messageDisplayer;
        activeMessageRoutine.MessageData = messageData;
        // The coroutine handle is stored so AddMessageToQueue and StopAllMessages can stop it
        // early.
        activeMessageRoutine.Coroutine = StartCoroutine(DisplayingMessage(messageDisplayer, activeMessageRoutine));
        ActiveMessageRoutines.Add(activeMessageRoutine);
    }

    System.Collections.IEnumerator DisplayingMessage(GameObject messageDisplayer, ActiveMessageRoutine messageRoutine)
    {
        SpriteRenderer background = messageDisplayer.GetComponentInChildren<SpriteRenderer>();
        TMP_Text text = messageDisplayer.GetComponentInChildren<TMP_Text>();

        Vector2 startPosition = DisplayPositionRelativeToCharacter - InOutOffsetFromDisplayPosition;
        Vector2 endPosition = DisplayPositionRelativeToCharacter + InOutOffsetFromDisplayPosition;

        // The first child is moved, not the root, so the root can keep following the target while
        // the child slides in local space.
        messageDisplayer.transform.GetChild(0).DOLocalMove(DisplayPositionRelativeToCharacter, InDuration).From(startPosition).SetEase(Ease.InOutCubic).SetId(TweenId);
        background.DOFade(0.5f, InDuration).From(0).SetEase(Ease.Linear).SetId(TweenId);
        text.DOFade(1f, InDuration).From(0).SetEase(Ease.Linear).SetId(TweenId);

        // With the defaults the message is fully shown after 0.6 s and holds for 1.5 s more, so it
        // starts leaving at 2.1 s and finishes at 2.45 s.
        yield return new WaitForSeconds(InDuration);

        yield return new WaitForSeconds(DisplayDuration);


        messageDisplayer.transform.GetChild(0).DOLocalMove(endPosition, OutDuration).From(DisplayPositionRelativeToCharacter).SetEase(Ease.InOutCubic).SetId(TweenId);
        background.DOFade(0, OutDuration).From(0.5f).SetEase(Ease.Linear).SetId(TweenId);
        text.DOFade(0, OutDuration).From(1).SetEase(Ease.Linear).SetId(TweenId);


        yield return new WaitForSeconds(OutDuration);

        // Deactivating, deregistering and returning to the pool happen together, so the displayer
        // is never both active and free.
        messageDisplayer.SetActive(false);
        ActiveMessageRoutines.Remove(messageRoutine);
        AvailableMessageDisplayers.Add(messageDisplayer);
    }

    bool HasEnoughSpaceToDisplayTheNextMessage(GameObject messageDisplayer, MessageData messageData)
    {
        bool hasEnoughSpace = true;

        //If we are trying the display a message before the new message is updated this script shuts down everything, and we return false to try again.
        if(messageData == null || messageData.TargetRef == null)
        {
            // StopAllMessages also empties the pending queue, so the bad message is dropped and
            // Update finds nothing to show next frame.
            StopAllMessages();
            return false;
        }

        //Macro Calculate the bounds of the new message
        Bounds newMessageBounds = new Bounds();
        newMessageBounds.size = MessageDisplayerBounds.size;
        // The box sits at the in-animation start point above the target. A target at (10,0) with
        // the defaults gives a center of (10,6.5). Active messages use the same formula, so boxes
        // are compared where they start, whatever the current animation progress.
        newMessageBounds.center = (Vector2)messageData.TargetRef.position + DisplayPositionRelativeToCharacter - InOutOffsetFromDisplayPosition;

        //Then check collission against all active messages
        for (int i = 0; i < ActiveMessageRoutines.Count; i++)
        {
            ActiveMessageRoutine activeMessageRoutine = ActiveMessageRoutines[i];
            if(activeMessageRoutine.Displayer == messageDisplayer) { continue; }
            Bounds activeMessageBounds = new Bounds(); 
            activeMessageBounds.size = MessageDisplayerBounds.size;
            activeMessageBounds.center = (Vector2)activeMessageRoutine.MessageData.TargetRef.position + DisplayPositionRelativeToCharacter - InOutOffsetFromDisplayPosition;

            if (newMessageBounds.Intersects(activeMessageBounds)) 
            { 
                hasEnoughSpace = false; 
                break;
            }
        }

        return hasEnoughSpace;
    }

    /// <summary>
    /// Draws the bounds' XY rectangle at z 0 with Debug.DrawLine, and each line lasts 5 seconds in
    /// the Scene view.
    /// </summary>
    void DrawBounds(Bounds b, Color color)
    {
        // Bottom band corners
        Vector3 bLeft = new Vector3(b.min.x, b.min.y, 0);
        Vector3 tRight = new Vector3(b.max.x, b.max.y, 0);
        Vector3 bRight = new Vector3(tRight.x, bLeft.y, 0);
        Vector3 tLeft = new Vector3(bLeft.x, tRight.y, 0);

        float durationSeconds = 5.0f;

        // Bottom band lines
        Debug.DrawLine(tLeft, tRight, color, durationSeconds);
        Debug.DrawLine(tRight, bRight, color, durationSeconds);
        Debug.DrawLine(bRight, bLeft, color, durationSeconds);
        Debug.DrawLine(bLeft, tLeft, color, durationSeconds);

    }
}
