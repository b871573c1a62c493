using System.Collections.Generic;
using System.Linq;
using SELSAREL;
using SELSAREL.CostumeSystem;
using SELSAREL.InventorySystem;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Tests
{
    public class CostumeTests : SceneTest
    {
        static GameObject CostumeObject(string name) =>
            Find<JUCostumeManager>().CostumeRoot.Find(name).gameObject;

        [Fact]
        public void CostumesComeFromCostumeRootAndOnlyTheEquippedOneShows()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            Assert.Equal(new[] { "costume_a", "bodysuit", "bunny", "maid", "hada" }, costumes.Costumes.Select(c => c.CostumeId));
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            Assert.True(CostumeObject("Costume A").activeSelf);
            Assert.False(CostumeObject("bodysuit").activeSelf);

            var equipped = new List<string>();
            costumes.CostumeEquipped += c => equipped.Add(c.CostumeId);
            costumes.Costumes[1].EnableFootwearGrounding = true;
            costumes.Costumes[1].SoleHeightOffset = 0.05f;
            Assert.True(costumes.EquipCostume("bodysuit"));
            Assert.Equal(new[] { "bodysuit" }, equipped);
            Assert.Equal(new[] { "bodysuit" }, Example.Scenes.CostumeNames.Where(n => CostumeObject(n).activeSelf));
            Assert.Equal(0.05f, Find<JUFootPlacement>().SoleHeightOffset);
        }

        [Fact]
        public void ALockedOrUnknownCostumeIsRefused()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            var equipped = new List<string>();
            costumes.CostumeEquipped += c => equipped.Add(c.CostumeId);

            Assert.False(costumes.IsUnlocked("hada"));
            Assert.False(costumes.EquipCostume("hada"));
            Assert.False(costumes.EquipCostume("swimsuit"));
            Assert.False(costumes.UnlockCostume("swimsuit"));
            Assert.Empty(equipped);
            Assert.Equal("costume_a", costumes.EquippedCostumeId);
            Assert.True(CostumeObject("Costume A").activeSelf);
        }

        [Fact]
        public void AShopCostumeUnlocksOnlyAfterItsPurchaseWhichPlayerPrefsRemember()
        {
            Start();
            var costumes = Find<JUCostumeManager>();
            Assert.False(costumes.UnlockCostume("bunny"));
            Assert.False(costumes.EquipCostume("bunny"));

            var unlocked = new List<string>();
            costumes.CostumeUnlocked += c => unlocked.Add(c.CostumeId);
            Assert.True(costumes.UnlockCostumeFromShop("bunny", true));
            Assert.Equal(new[] { "bunny" }, unlocked);
            Assert.Equal("bunny", costumes.EquippedCostumeId);
            Assert.Equal(1, PlayerPrefs.GetInt("JU_SHOP_COSTUME_PURCHASED_bunny"));
            Assert.False(costumes.IsUnlocked("maid"));

            SceneManager.LoadScene("SampleScene");
            Frames(2);
            costumes = Find<JUCostumeManager>();
            Assert.True(costumes.IsUnlocked("bunny"));
            Assert.Equal("costume_a", costumes.EquippedCostumeId);

            costumes.ClearShopPurchaseRecords();
            Assert.False(costumes.IsUnlocked("bunny"));
            Assert.False(PlayerPrefs.HasKey("JU_SHOP_COSTUME_PURCHASED_bunny"));
            Assert.False(costumes.UnlockCostume("bunny"));
        }
    }
}
