using System.Collections.Generic;
using System.Linq;
using Infrastructure;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RalsaNo.Tests
{
    /// <summary>
    /// UI rules jobs rely on: a slab list shows one slab per entry of its data, and the loading
    /// screen reports loading between Activate and Deactivate.
    /// </summary>
    public class UiTests
    {
        [Fact]
        public void SlabListShowsOneSlabPerEntry()
        {
            var prefab = new GameObject("SlabPrefab").AddComponent<TextButtonSlabScript>();
            var listObj = new GameObject("List");
            // The list puts its slabs under the layout group it finds on itself or its children.
            listObj.AddComponent<GridLayoutGroup>();
            var list = listObj.AddComponent<DelegateAutoListScript<ITextSlabContent, TextButtonSlabScript>>();
            list.getPrefabForItem = item => prefab;
            var entries = new List<ITextSlabContent>
            {
                new TextSlabContent("Build", key: "build"),
                new TextSlabContent("Research", key: "research"),
                new TextSlabContent("Craft", key: "craft"),
            };

            list.Initialize(entries);
            list.ResetDisplay();

            Assert.Equal(3, list.Count);
            Assert.Equal(entries.ToHashSet(), list.AllItems.ToHashSet());
            Assert.Equal(3, list.AllSlabs.Distinct().Count());
            Assert.Equal(3, listObj.transform.childCount);
        }

        [Fact]
        public void LoadingScreenIsLoadingOnlyBetweenActivateAndDeactivate()
        {
            var screen = new GameObject("LoadingScreen").AddComponent<LoadingScreenScript>();
            Assert.False(screen.IsLoading);

            screen.Activate(false);
            Assert.True(screen.IsLoading);
            Assert.True(screen.gameObject.activeSelf);

            screen.Deactivate(false);
            Assert.False(screen.IsLoading);
            Assert.False(screen.gameObject.activeSelf);
        }
    }
}
