/*
 * Maps objects to integer keys so they can be handed to Box2D as pointer-sized user data and
 * looked up again later.
 */
using System.Collections.Generic;

namespace WaveEngine.Box2D
{
    internal class UserDataStore
    {
        private int userDataIndex;
        private Dictionary<int, object> userDataDictionary;

        public UserDataStore()
        {
            // Keys start at 1 and only increase, so 0 never names a stored object.
            this.userDataIndex = 1;
            this.userDataDictionary = new Dictionary<int, object>();
        }

        public int StoreUserData(object userData)
        {
            int key = this.userDataIndex++;
            this.userDataDictionary.Add(key, userData);
            return key;
        }

        public T GetUserData<T>(int key)
        {
            object userData;
            if (this.userDataDictionary.TryGetValue(key, out userData))
            {
                // An unknown or removed key yields default(T); a stored object of another type
                // throws on the cast.
                return (T)userData;
            }

            return default(T);
        }

        public void RemoveUserData(int key)
        {
            this.userDataDictionary.Remove(key);
        }
    }
}
