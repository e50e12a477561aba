/*
 * A recipe is saved to disk and reloaded through Init, LoadRecipe and the XML variants, and each
 * check reads the reloaded recipe. Stamp's and Backdrop's Ready flags are NonSerialized, so they
 * are false after loading until Init runs on the function. The missing-file case shows LoadRecipe
 * throwing while Init carries on with an empty recipe.
 */
using System;
using System.IO;
using FennoTor.Halcon.Framework;
using FennoTor.Halcon.Framework.Process;
using HalconDotNet;
using Xunit;

namespace FennoTor.Halcon.Tests
{
    [Serializable]
    class Stamp : Print
    {
        public int Threshold;
        [NonSerialized] public bool Ready;
        public override string DisplayName => "Stamp";
        public override void Init() { Ready = true; }
        /// <summary>
        /// A Threshold of 42 is above 40, so a Stamp loaded with it flags PrintNG and the part
        /// grades 2.
        /// </summary>
        public override void Process(HObject i, out HObject o, Cell c) { c.PrintNG = Threshold > 40; o = i; }
    }

    [Serializable]
    class Backdrop : IBackground
    {
        [NonSerialized] public bool Ready;
        public override string DisplayName => "Backdrop";
        public override void Init() { Ready = true; }
    }

    public class RecipeTests
    {
        [Fact]
        public void InitLoadsTheDefaultRecipeAndInspectsWithIt()
        {
            CoreManager core = Parts.Fresh(new Recipe
            {
                MainPrintFunction = new Stamp { Threshold = 42 }, MainBackgroundFunction = new Backdrop(), EnableChipping = false,
            });
            Config.Instance.DefaultRecipePath = Path.Combine(Config.AppDataPath, "Mono.rcp");
            core.SaveRecipe(Config.Instance.DefaultRecipePath);
            // Saves the settings holding DefaultRecipePath, the file that Init reads the recipe
            // from.
            Config.Instance.SaveConfig();
            // Cleared so the asserts can only pass on a recipe read from the file.
            core.Recipe = null;

            core.Init();

            Recipe recipe = core.Recipe;
            Assert.Equal(Config.Instance.DefaultRecipePath, recipe.RecipeName);
            Assert.True(((Stamp)recipe.MainPrintFunction).Ready);
            Assert.True(((Backdrop)recipe.MainBackgroundFunction).Ready);
            // EnableChipping false must survive the save and reload.
            Assert.False(recipe.EnableChipping);
            Assert.Equal(2, Parts.Inspect().Quality);
        }

        [Fact]
        public void InitFallsBackToTheDefaultRecipeWhenTheFileIsMissing()
        {
            CoreManager core = Parts.Fresh(new Recipe { MainPrintFunction = new Stamp() });
            Config.Instance.DefaultRecipePath = Path.Combine(Config.AppDataPath, "gone.rcp");
            Config.Instance.SaveConfig();

            Assert.Throws<FileNotFoundException>(() => core.LoadRecipe(Config.Instance.DefaultRecipePath, out _));
            // Unlike LoadRecipe, Init does not throw; it leaves an empty recipe with no name.
            core.Init();

            Assert.Null(core.Recipe.MainPrintFunction);
            Assert.Null(core.Recipe.RecipeName);
        }

        [Fact]
        public void XmlVariantsSaveAndLoadTheCurrentRecipe()
        {
            CoreManager core = Parts.Fresh(new Recipe { MainPrintFunction = new Stamp { Threshold = 7 } });
            string path = Path.Combine(Config.AppDataPath, "Mono.xml");
            core.SaveRecipeXml(path);
            // Resets to an empty recipe, so the Threshold of 7 seen after loading must come from
            // the file.
            core.DefaultRecipeXml();
            Assert.Null(core.Recipe.MainPrintFunction);

            core.LoadRecipeXml(path);

            Assert.Equal(path, core.Recipe.RecipeName);
            Assert.Equal(7, ((Stamp)core.Recipe.MainPrintFunction).Threshold);
        }
    }
}
