/*
 * An inspector button creates NumDrives objects for this object, named by index from 0 to
 * NumDrives-1, and gives each a Drive and a Drive_Speed. A count of zero or less creates nothing.
 */
using UnityEngine;
using NaughtyAttributes;

namespace dalnebex
{
    public class CreateDrives : MonoBehaviour
    {
        public int NumDrives;

        [Button("Create Drives", EButtonEnableMode.Always)]
        void Create()
        {
            for (int i = 0; i < NumDrives; i++)
            { 
                GameObject drive = Global.AddGameObjectIfNotExisting(i.ToString(), this.gameObject);
                Global.AddComponentIfNotExisting<Drive>(drive);
                Global.AddComponentIfNotExisting<Drive_Speed>(drive);
            }
        }
    }
}
