/**
 * GameMainEntry: for cs code loader, which was by launcher; 
**/

using UnityEngine;

namespace Civil
{
    /// <summary>
    /// GetInstance is the only place that creates this component: on its first call it makes a new
    /// GameObject and adds the component to it. The private constructor also stores the instance in
    /// _Singleton when it runs.
    /// </summary>
    internal class GameMainEntry : MonoBehaviour
    {
        private GameMainEntry()
        {
            _Singleton = this;
        }

        private static GameObject _MainEntryGo = null;
        private static GameMainEntry _Singleton = null;
        /// <summary>
        /// The first call creates the GameObject named by GameMainEntryName and adds this
        /// component, which runs Awake. Every later call returns the stored instance.
        /// </summary>
        public static GameMainEntry GetInstance()
        {
            if (_Singleton == null)
            {
                _MainEntryGo = new GameObject(LauncherConst.GameMainEntryName);
                _Singleton = _MainEntryGo.AddComponent<GameMainEntry>();
            }

            return _Singleton;
        }

        void Awake()
        {
            Debug.Log(" Game is beginning! And this is the first game frame.");

            // The launcher GameObject destroys itself right after calling LetsPlayNow, so this
            // object must survive scene loads on its own.
            GameObject.DontDestroyOnLoad(gameObject);
            
            // The game loop is started here by a type name, so it begins as soon as GetInstance
            // adds this component.
            AssemblyType.AddComponentByType(gameObject, "PalMainLoop");
        }

        /// <summary>
        /// This only logs; all of the startup work has already happened in Awake.
        /// </summary>
        public void LetsPlayNow()
        {
            Debug.Log(" GameMainEntry: Lets Play the game now!");
        }
    }
}
