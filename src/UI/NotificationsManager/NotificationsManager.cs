/*
 * Spawns notifications into a holder as a stack with the newest on top. Each notification removes
 * itself after its display duration. The list order is the stack order, and index 0 is the top
 * slot. After every add or removal, each entry's stored movement tween is killed and a new one
 * slides it to the slot for its index. The small variant uses its own prefab and a shorter
 * duration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using UnityEngine;

namespace DisplayScripts
{
    public class NotificationsManager : MonoBehaviour
    {
        public static NotificationsManager Instance;
        public float notificationDisplayDuration = 10;
        public float smallNotificationDisplayDuration = 3;
        public Transform notificationHolder;
        [SerializeField] private GameObject notificationPrefab;
        [SerializeField] private GameObject smallNotificationPrefab;
        /// <summary>
        /// Each entry pairs a notification with its running slide tween. A tuple is a value type,
        /// so changes to an entry have to be written back into the list.
        /// </summary>
        private List<(NotificationInstance instance, Tween movementTween)> notifications = new();
        public float notificationsSpacing;

        private void Awake()
        {
            Instance = this;
        }

        public void DisplayNotification(string title, string text)
        {
            var notificationInstance = SpawnNotifiction(title, text, false);
            // Removal is scheduled in scaled time; with the defaults the notification stays 10 s.
            DOVirtual.DelayedCall(notificationDisplayDuration, () =>
            {
                DestroyNotification(notificationInstance);
            }, false);
            // Inserted at the front, so the new notification takes slot 0 and the others move one
            // slot down.
            notifications.Insert(0, new ValueTuple<NotificationInstance, Tween>(notificationInstance, null));
            UpdateNotificationsPosition();
        }
        
        public void DisplaySmallNotification(string text)
        {
            // The text goes in the title slot, and the body is left empty.
            var notificationInstance = SpawnNotifiction(text, "", true);
            DOVirtual.DelayedCall(smallNotificationDisplayDuration, () =>
            {
                DestroyNotification(notificationInstance);
            }, false);
            notifications.Insert(0, new ValueTuple<NotificationInstance, Tween>(notificationInstance, null));
            UpdateNotificationsPosition();
        }

        private void DestroyNotification(NotificationInstance notificationInstance)
        {
            // First throws if the instance is no longer in the list.
            notifications.Remove(notifications.First(x => x.instance == notificationInstance));
            notificationInstance.HideNotification();
            UpdateNotificationsPosition();
        }

        private NotificationInstance SpawnNotifiction(string title, string text, bool useSmallVariant)
        {
            // The NotificationInstance may sit on a child, which is why positioning is done on its
            // parent, the spawned root.
            var spawnedNotification = Instantiate(useSmallVariant? smallNotificationPrefab : notificationPrefab, notificationHolder);
            var notificationInstance = spawnedNotification.GetComponentInChildren<NotificationInstance>();
            
            // Add the offset to the inital position of the notification, so it's visible.
            spawnedNotification.transform.GetComponent<RectTransform>().anchoredPosition = GetNotificationPositionAtIndex(0);
            notificationInstance.DisplayNotification(title, text);
            return notificationInstance;
        }

        private void UpdateNotificationsPosition()
        {
            for (int i = 0; i < notifications.Count; i++)
            {
                var notification = notifications[i];
                // The spawned root, the parent of the NotificationInstance, is what gets moved.
                var notificationRectTransform = notification.instance.transform.parent.GetComponent<RectTransform>();
                var notificationAnchoredPosition = notificationRectTransform.anchoredPosition;
                // Only y changes; x stays as it is.
                notificationAnchoredPosition.y = GetNotificationPositionAtIndex(i).y;
                
                //Cancel the last tween of this notification if it was created
                //because of limitations with tween structs, the order is the following:
                notification.movementTween?.Kill();

                //After those ones, we can now create the new tween and update it in the list
                notification.movementTween = notificationRectTransform.DOAnchorPosY(notificationAnchoredPosition.y, 0.25f)
                .SetEase(Ease.OutSine, 0.5f);
                // Writes the modified copy back, so the new tween can be killed on the next
                // update.
                notifications[i] = notification;
            }
        }

        /// <summary>
        /// Slots are computed from the large prefab's size, even for small notifications. For a
        /// 300×100 prefab with a spacing of 10, slot 0 is (-150, -50) and slot 2 is (-150, -270).
        /// </summary>
        private Vector3 GetNotificationPositionAtIndex(int index)
        {
            var rect = notificationPrefab.GetComponent<RectTransform>();
            return new Vector3(-rect.rect.width/2, -rect.rect.height/2, 0) + Vector3.down * index * (rect.rect.height + notificationsSpacing);
        }
    }
}
