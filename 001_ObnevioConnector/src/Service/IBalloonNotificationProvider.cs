/*
 * One-method contract for showing a notification string in a balloon.
 */
using System;
using System.Windows;

namespace Obnevio.Connector.Service
{
    public interface IBalloonNotificationProvider
    {
        void ShowBalloonNotification(String notification);
    }
}
