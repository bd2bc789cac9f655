using System;
using UnityEngine;

namespace Data.Json.App
{
    /// <summary>
    /// A named bit of one of the user's permission masks (stufe, tab access or write access)
    /// </summary>
    [Serializable]
    public class AdminPermission
    {
        public enum Category
        {
            Stufe = 0,
            TabAccess = 1,
            WriteAccess = 2
        }

        public string name;
        public int bit;
        [SerializeField]
        private int category;

        public Category PermissionType
        {
            get { return (Category)category; }
        }
    }
}
