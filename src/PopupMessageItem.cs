/*
 * Bundles one popup's message, icon and icon-rotation flag, set together by the constructor.
 */
using UnityEngine;

public class PopupMessageItem
{
    public string Message;
    public string Icon;
    public bool RotateIcon;

    public PopupMessageItem(string theMessage, string theIcon, bool theRotateIcon)
    {
        Message = theMessage;
        Icon = theIcon;
        RotateIcon = theRotateIcon;
    }
}
