// Stand-in for the game's classes that the mod and the example use: round, quota and mood state,
// the Company desk, and the players.
using System.Collections.Generic;
using GameNetcodeStuff;
using UnityEngine;

public class StartOfRound : MonoBehaviour
{
    public static StartOfRound Instance;
    public float companyBuyingRate = 1;
    public int randomMapSeed;
    public PlayerControllerB[] allPlayerScripts;
    public Transform elevatorTransform;
    private void Awake() => Instance = this;
    public void ShipHasLeft() { }
}

public class TimeOfDay : MonoBehaviour
{
    public static TimeOfDay Instance;
    public QuotaSettings quotaVariables = new QuotaSettings();
    public int daysUntilDeadline = 3, quotaFulfilled, profitQuota = 130, timesFulfilledQuota;
    public CompanyMood currentCompanyMood;
    private void Awake() => Instance = this;
}

public class QuotaSettings
{
    public int deadlineDaysAmount = 3;
}

public class CompanyMood : Object { }

public class GrabbableObject : MonoBehaviour
{
    public int scrapValue;
}

public class DepositItemsDesk : MonoBehaviour
{
    public bool doorOpen, attacking;
    public List<GrabbableObject> itemsOnCounter = new List<GrabbableObject>();

    private void Start() { }
    public void OpenShutDoor(bool open) => doorOpen = open;
    public void Attack() => attacking = true;

    public void SellItemsOnServer()
    {
        int total = 0;
        foreach (GrabbableObject item in itemsOnCounter) total += item.scrapValue;
        int profit = (int)(total * StartOfRound.Instance.companyBuyingRate);
        SellAndDisplayItemProfits(profit, profit);
    }

    public void SellAndDisplayItemProfits(int profit, int newGroupCredits)
    {
        itemsOnCounter.Clear();
        TimeOfDay.Instance.quotaFulfilled += profit;
    }
}

namespace GameNetcodeStuff
{
    public class PlayerControllerB : MonoBehaviour
    {
        public bool isPlayerControlled, isPlayerDead;
        public Camera gameplayCamera;
    }
}
