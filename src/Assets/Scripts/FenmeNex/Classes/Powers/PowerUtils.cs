/*
 * Finds the rack tile tapped this frame. When the first touch has just begun, it raycasts all UI
 * under that point and returns the first hit that carries a UIRackTile. It returns null when there
 * is no such touch or tile.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

class PowerUtils
{
    public static UIRackTile GetCurrentRackTileTapped()
    {
        if (Input.touchCount > 0 &&
        Input.touches[0].phase == TouchPhase.Began)
        {
            return GetTileUnderPointer(Input.touches[0].position);
        }
        return null;
    }

    private static UIRackTile GetTileUnderPointer(Vector3 position)
    {
        PointerEventData eventDataCurrentPosition = new PointerEventData(EventSystem.current) { pointerId = -1 };
        eventDataCurrentPosition.position = position;
        List<RaycastResult> results = new List<RaycastResult>();
        EventSystem.current.RaycastAll(eventDataCurrentPosition, results);
        foreach (var res in results)
        {
            UIRackTile t = res.gameObject.GetComponent<UIRackTile>();
            if (t != null)
            {
                return t;
            }
        }
        return null;
    }
}
