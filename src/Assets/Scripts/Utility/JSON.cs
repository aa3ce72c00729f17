/*
 * Forwards JSON text to JSONNode.Parse inside the UTNotifications namespace.
 */
using System;

namespace UTNotifications {
    public static class JSON  {

        public static JSONNode Parse(String aJSON) {
            return JSONNode.Parse(aJSON);
        }
    }
}
