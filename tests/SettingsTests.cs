/*
 * Checks the settings widgets one at a time: the sound slider driving the master mixer and
 * persisting its level, clearing saved preferences, the settings and status cards opening with an
 * animation that locks their buttons, the hover-to-reveal password field, and a localized long
 * text. Each test wires its components by hand, filling private fields through Set, and advances
 * the engine by explicit steps or timed runs.
 */
using Main;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Localization;
using UnityEngine.UI;
using Xunit;

namespace Tests
{
    public class SettingsTests : EngineTest
    {
        /// <summary>
        /// Creates the controller and its child slider inside one Engine.Build, then steps once so
        /// the controller has run before the caller reads the slider. The mixer is made outside the
        /// build so that the same instance can be returned and queried.
        /// </summary>
        private static (SoundController, Slider, AudioMixer) BuildSoundSettings()
        {
            SoundController controller = null;
            Slider slider = null;
            AudioMixer mixer = new AudioMixer("MasterVolume");
            Engine.Build(() =>
            {
                controller = Add<SoundController>("Sound");
                slider = Add<Slider>("Volume", controller.transform);
                Set(controller, "mainMixer", mixer);
                Set(controller, "soundLevelSlider", slider);
            });
            Engine.Step();
            return (controller, slider, mixer);
        }

        [Fact]
        public void MasterVolumeFollowsTheSliderAndIsKeptForTheNextStart()
        {
            (_, Slider slider, AudioMixer mixer) = BuildSoundSettings();
            // With no saved level the slider starts at full volume.
            Assert.Equal(1f, slider.value);

            slider.value = 0.5f;
            mixer.GetFloat("MasterVolume", out float decibels);
            // The expected −6.0206 dB is 20·log10(0.5), the amplitude-to-decibel value of a half
            // slider, compared to three decimals. The raw slider value is what gets saved under
            // SoundLevel.
            Assert.Equal(-6.0206f, decibels, 3);
            Assert.Equal(0.5f, PlayerPrefs.GetFloat("SoundLevel"));

            // Resetting the engine and reloading the preferences stands for a restart. The rebuilt
            // slider must read 0.5 back, and the mixer must get the same −6.0206 dB without the
            // slider being touched.
            Engine.Reset();
            PlayerPrefs.Reload();
            (_, slider, mixer) = BuildSoundSettings();
            Assert.Equal(0.5f, slider.value);
            mixer.GetFloat("MasterVolume", out decibels);
            Assert.Equal(-6.0206f, decibels, 3);

            // A zero slider has no logarithm, so the mixer is expected at the −80 dB floor
            // instead.
            slider.value = 0f;
            mixer.GetFloat("MasterVolume", out decibels);
            Assert.Equal(-80f, decibels, 3);
        }

        [Fact]
        public void ClearPlayerPrefsEmptiesThem()
        {
            PlayerPrefs.SetInt("LastUsedDeviceMode", 2);
            PlayerPrefs.SetFloat("SoundLevel", 0.3f);

            // Both keys were set just above, so reading them back yields the defaults −1 and 1
            // only if the component removed them.
            Add<ClearPlayerPrefs>("Clear").DleteAll();

            Assert.Equal(-1, PlayerPrefs.GetInt("LastUsedDeviceMode", -1));
            Assert.Equal(1f, PlayerPrefs.GetFloat("SoundLevel", 1f));
        }

        [Fact]
        public void SettingsCardOpensAboveTheButtonAndUnfocusClosesIt()
        {
            GameObject card = Engine.Prefab(new GameObject("SettingsCard"));
            Add<SettingUnfocus>("Background", card.transform);
            Transform canvas = new GameObject("Canvas").transform;
            SettingsButton settings = Add<SettingsButton>("SettingsButton", Add<RectTransform>("Footer", canvas));
            Button button = settings.gameObject.AddComponent<Button>();
            Set(settings, "_settingsCard", card);

            settings.OpenSettingsCard();
            // A clone of the card prefab carries the (Clone) suffix, and Transform.Find only looks
            // at direct children. The card is therefore expected at the canvas root rather than
            // under the footer or the button.
            Transform opened = canvas.Find("SettingsCard(Clone)");
            Assert.NotNull(opened);
            Assert.False(button.interactable);
            Engine.RunFor(0.5f);
            Assert.True(button.interactable);
            Assert.Equal(Vector3.one, opened.localScale);

            opened.Find("Background").GetComponent<SettingUnfocus>().CallUnfocus();
            Engine.Step();
            // Destroy takes effect at the end of a frame, hence the Step. Unity's overloaded ==
            // reports a destroyed object as null, which Assert.Null would not see.
            Assert.True(opened == null);
        }

        [Fact]
        public void StatusCardOpensOnTheFirstClickAndClosesOnTheSecond()
        {
            GameObject card = Engine.Prefab(new GameObject("StatusCard", typeof(RectTransform)));
            StatusButton status = Add<StatusButton>("StatusButton");
            Button button = status.gameObject.AddComponent<Button>();
            Set(status, "statusCard", card);

            status.OpenStatusCard();
            Transform opened = status.transform.Find("StatusCard(Clone)");
            // Unlike the settings card, this card opens as a child of the button itself, scaled to
            // 1.5 and raised to y 130 once 0.6 s have passed.
            Engine.RunFor(0.6f);
            Assert.True(button.interactable);
            Assert.Equal(new Vector3(1.5f, 1.5f, 1.5f), opened.localScale);
            Assert.Equal(130f, opened.localPosition.y, 3);

            // The second call closes the card instead of opening another one. The button locks at
            // once and unlocks again when the card is gone.
            status.OpenStatusCard();
            Assert.False(button.interactable);
            Engine.RunFor(0.6f);
            Assert.True(opened == null);
            Assert.True(button.interactable);
        }

        [Fact]
        public void PasswordIsShownOnlyWhileThePointerIsOverIt()
        {
            TMP_InputField field = Add<TMP_InputField>("Password");
            field.contentType = TMP_InputField.ContentType.Password;
            PasswordShow show = Add<PasswordShow>("Eye");
            Set(show, "passwordField", field);

            show.OnPointerEnter(new PointerEventData(EventSystem.current));
            // While revealed, the field uses standard content with rich text off; leaving the icon
            // restores both.
            Assert.Equal(TMP_InputField.ContentType.Standard, field.contentType);
            Assert.False(field.richText);

            show.OnPointerExit(new PointerEventData(EventSystem.current));
            Assert.Equal(TMP_InputField.ContentType.Password, field.contentType);
            Assert.True(field.richText);
        }

        [Fact]
        public void LongTextLoaderShowsTheLocalizedText()
        {
            LongTextLoader loader = null;
            Engine.Build(() =>
            {
                loader = Add<LongTextLoader>("Description");
                loader.textDisplay = Add<TextMeshProUGUI>("Text", loader.transform);
                loader.sceneDescriptionAsset = new LocalizedAsset<TextAsset> { TableReference = "MivanixAssetsTable", TableEntryReference = "Long_Text_Description" };
            });
            Engine.Step();

            Assert.StartsWith("This application", loader.textDisplay.text);
        }
    }
}
