/*
 * One tutorial page's localized text, sprite, and open and close UnityEvents.
 */
using System;
using I2.Loc;
using UnityEngine;
using UnityEngine.Events;

[Serializable]
public struct TutorialPage
{
    public LocalizedString Description;
    public Sprite Sprite;
    public UnityEvent OnOpen;
    public UnityEvent OnClose;
}
