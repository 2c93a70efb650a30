/*
 * Forwards pointer press, release and exit on its object as two parameterless events, so another
 * script can track whether the object is currently being held.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System;

public class LongPressHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    public event Action onPointerDown;
    public event Action onPointerUp;

    public void OnPointerDown(PointerEventData eventData)
    {
        onPointerDown?.Invoke();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        onPointerUp?.Invoke();
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        onPointerUp?.Invoke(); // ボタン外に出たら指を離したとみなす
    }
}
