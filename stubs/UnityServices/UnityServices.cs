// Stand-in for Unity Gaming Services Core (Unity.Services.Core): logs the initialization it is asked for, reaches no service.
using System.Threading.Tasks;
using UnityEngine;

namespace Unity.Services.Core
{
    public static class UnityServices
    {
        public static Task InitializeAsync()
        {
            Debug.Log("UnityServices.InitializeAsync");
            return Task.CompletedTask;
        }
    }
}
