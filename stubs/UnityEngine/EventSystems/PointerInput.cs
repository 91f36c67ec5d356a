// Stand-in for Unity's input module and ExecuteEvents (UnityEngine.EventSystems): the host (player,
// tests) presses, drags and releases on named objects; written for this project, not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// One pointer driven by the host. Each event goes to the target or its nearest parent that has
    /// an enabled component implementing the handler interface; inactive targets receive nothing.
    /// </summary>
    public static class PointerInput
    {
        private static PointerEventData _data;

        private static void Down(GameObject target, Vector2 screenPos)
        {
            _data = new PointerEventData { position = screenPos };
            if (Receives(target))
            {
                Send<IPointerDownHandler>(FindHandler<IPointerDownHandler>(target), h => h.OnPointerDown(_data));
            }
        }

        private static void Up(GameObject target, Vector2 screenPos)
        {
            PointerEventData data = Move(screenPos);
            if (Receives(target))
            {
                Send<IPointerUpHandler>(FindHandler<IPointerUpHandler>(target), h => h.OnPointerUp(data));
            }
        }

        private static void Click(GameObject target, Vector2 screenPos)
        {
            PointerEventData data = Move(screenPos);
            if (Receives(target))
            {
                Send<IPointerClickHandler>(FindHandler<IPointerClickHandler>(target), h => h.OnPointerClick(data));
            }
        }

        /// <summary>Moves a pressed pointer to screenPos; the first move begins the drag.</summary>
        private static void Drag(GameObject target, Vector2 screenPos)
        {
            PointerEventData data = Move(screenPos);
            if (!data.dragging)
            {
                if (!Receives(target))
                {
                    return;
                }
                data.pointerDrag = FindHandler<IDragHandler>(target) ?? FindHandler<IBeginDragHandler>(target);
                data.dragging = true;
                Send<IBeginDragHandler>(FindHandler<IBeginDragHandler>(data.pointerDrag), h => h.OnBeginDrag(data));
            }
            Send<IDragHandler>(FindHandler<IDragHandler>(data.pointerDrag), h => h.OnDrag(data));
        }

        /// <summary>Down, Up and Click at the target's screen position (its world x, y).</summary>
        public static void Tap(GameObject target)
        {
            Vector2 pos = ScreenPos(target);
            Down(target, pos);
            Up(target, pos);
            Click(target, pos);
        }

        /// <summary>Down at the target, BeginDrag, Drag in five steps to `to`, Up at `to` (no Click).</summary>
        public static void DragTo(GameObject target, Vector2 to)
        {
            Vector2 from = ScreenPos(target);
            Down(target, from);
            for (int i = 1; i <= 5; i++)
            {
                Drag(target, Vector2.Lerp(from, to, i / 5f));
            }
            Up(target, to);
        }

        private static Vector2 ScreenPos(GameObject target)
        {
            Vector3 world = target.transform.position;
            return new Vector2(world.x, world.y);
        }

        private static PointerEventData Move(Vector2 screenPos)
        {
            _data.position = screenPos;
            return _data;
        }

        private static bool Receives(GameObject target)
        {
            return target != null && target.activeInHierarchy;
        }

        /// <summary>The target or its nearest active parent with an enabled T component.</summary>
        private static GameObject FindHandler<T>(GameObject target) where T : class, IEventSystemHandler
        {
            if (target == null)
            {
                return null;
            }
            for (Transform t = target.transform; t != null; t = t.parent)
            {
                if (t.gameObject.activeInHierarchy && Handlers<T>(t.gameObject).Count > 0)
                {
                    return t.gameObject;
                }
            }
            return null;
        }

        private static List<T> Handlers<T>(GameObject go) where T : class, IEventSystemHandler
        {
            var list = new List<T>();
            foreach (Component c in go.GetComponents<Component>())
            {
                T handler = c as T;
                if (handler == null)
                {
                    continue;
                }
                Behaviour behaviour = c as Behaviour;
                if (behaviour == null || behaviour.isActiveAndEnabled)
                {
                    list.Add(handler);
                }
            }
            return list;
        }

        private static void Send<T>(GameObject go, Action<T> call) where T : class, IEventSystemHandler
        {
            if (go == null)
            {
                return;
            }
            foreach (T handler in Handlers<T>(go))
            {
                call(handler);
            }
        }
    }
}
