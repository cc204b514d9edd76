// Stand-in for the game's Zorro.Core library: a singleton asset is the one loaded object of its type.
using System.Linq;
using UnityEngine;

namespace Zorro.Core
{
    public class SingletonAsset<T> where T : Object
    {
        public static T Instance => Resources.FindObjectsOfTypeAll<T>().FirstOrDefault();
    }
}
