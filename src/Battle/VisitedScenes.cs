/*
 * Counts how many times each non-empty scene name has been reported, in one shared static instance
 * that callers reach through the static onVisitedScene.
 */
using System.Collections;
using System.Collections.Generic;

namespace Battle {
    public class VisitedScenes {
        private static VisitedScenes _singleton = new VisitedScenes();

        private SortedList<string, int> _listVisitedArenas;

        public VisitedScenes() {
            _listVisitedArenas = new SortedList<string, int>(16);
        }

        public static void onVisitedScene(string sceneName, out bool alreadyVisited, out int count) {
            _singleton._onVisitedScene(sceneName, out alreadyVisited, out count);
        }

        private void _onVisitedScene(string sceneName, out bool alreadyVisited, out int count) {
            // A null or empty name reports "not visited" with count 0 and is not stored.
            if (string.IsNullOrEmpty(sceneName)) {
                alreadyVisited = false;
                count = 0;
            }
            else {
                count = 0;
                // On a hit, the stored count is raised and also returned. Example: on the second
                // visit the stored value is 1, so count becomes 2. On a first visit 1 is stored,
                // but count stays 0 from the failed TryGetValue.
                alreadyVisited = _listVisitedArenas.TryGetValue(sceneName, out count);
                if (alreadyVisited) {
                    _listVisitedArenas[sceneName] = ++count;
                }
                else {
                    _listVisitedArenas.Add(sceneName, 1);
                }
            }
        }
    }
}
