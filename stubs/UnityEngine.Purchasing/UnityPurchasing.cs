// Stand-in for Unity IAP's UnityEngine.Purchasing.UnityPurchasing (billing), plain: a store on this machine that
// knows the products the ConfigurationBuilder lists and never takes money. Initialize reports the store (StoreController)
// on the loop; every purchase then fails as declined, unless a test's own call has set PaymentsSucceed (the stand-in's
// own member; nothing in the game or the host sets it).
using System.Threading;
using System.Threading.Tasks;
using UnityStandIn;

namespace UnityEngine.Purchasing
{
    public static class UnityPurchasing
    {
        /// <summary>Whether purchases are paid. Only tests set it.</summary>
        public static bool PaymentsSucceed { get; set; }

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new StoreController(listener, builder.Products);
            Later(() => listener.OnInitialized(store, store));
        }

        /// <summary>Runs an action on the engine stand-in's loop, between frames, as the store's answers come.</summary>
        internal static void Later(System.Action action)
        {
            Task.Factory.StartNew(action, CancellationToken.None, TaskCreationOptions.None, Engine.Scheduler);
        }
    }
}
