/*
 * Central sound layer: static methods map each game event to a named clip and hand it to
 * AudioController with a stream group (MUSIC, FX, AMBIENT or VOICE), a volume and a loop flag, so
 * gameplay code such as the fire mission calls one method per event. Several looping effects have
 * matching Stop methods that stop by clip name, while the music and city-ambient methods replace
 * the previous track by releasing the whole group first. A single awakened instance supplies what
 * the statics cannot: the random voice pools built in Awake and the host for the camera and
 * screaming coroutines. Some methods return or use the length PlaySound reports, so a follow-up
 * sound or wait can be timed to it.
 */
using OBTAVEL.Audio;
using OBTAVEL;
using Tutorial;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// Being a MonoBehaviour lets the scene's handler run coroutines; the static helpers reach it
    /// through the static instance field.
    /// </summary>
    public class AudioHandler : MonoBehaviour
    {

        /// <summary>
        /// Set in Awake. The instance-based helpers (camera, screaming) fail if they are called
        /// before any AudioHandler has woken.
        /// </summary>
        private static AudioHandler instance;

        /// <summary>
        /// Handles from the most recent coin plays; each is null until its method first runs, and
        /// is kept so the next call can test IsPlaying and restart the sound instead of starting
        /// another copy.
        /// </summary>
        static PlayingSound _coinSound1;
        static PlayingSound _coinSound2;
        static PlayingSound _coinsSpendSound;

        /// <summary>
        /// Filled through the out parameter of PlayHighwayMusic and read only by SetMusicPitch; it
        /// stays null until the highway track has been started once.
        /// </summary>
        public static AudioStream highwayMusicAudioStream;

        /// <summary>
        /// Handle of the running crying loop; StartScreaming replaces it and StopScreaming stops
        /// it, but it is never set back to null.
        /// </summary>
        private Coroutine screamingCoroutine;

        private void Awake()
        {
            // The random voice pools are built in Awake, so the static Play calls that use them
            // need an awakened instance first.
            personRescueSounds = new RandomList<string>(new List<string>()
            {
                "fire_person_rescued1",
                "fire_person_rescued2",
                "fire_person_rescued3"
            });
            fearEmotions = new RandomList<string>(new List<string>()
            {
                "ep-hp-16",
                "ep-hp-17",
                "ep-hp-18"
            });
            happyEmotions = new RandomList<string>(new List<string>()
            {
                "ep-hp-27",
                "ep-hp-28",
                "ep-hp-29"
            });
            // Each Awake rebuilds the static pools and overwrites instance, so the most recently
            // awakened handler is the one that hosts coroutines.
            instance = this;
        }

        private void Start()
        {
            // The music volume is restored from the saved preference. It reads 0 if the key was
            // never saved.
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
        }

        public static void PlayBackgroundMusic()
        {
            // Releasing the music group first stops the previous track layering under the new
            // loop.
            AudioController.Release(StreamGroup.MUSIC);
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
            // The last two arguments are the per-sound volume and the loop flag; looping keeps
            // this track going until the MUSIC group is released again.
            AudioController.PlaySound("Loop 11 song", StreamGroup.MUSIC, 1, true);
        }

        public static void PlayMissionMusic()
        {
            // Releasing the music group first stops the previous track layering under this loop.
            AudioController.Release(StreamGroup.MUSIC);
            AudioController.PlaySound("Loop 22 song", StreamGroup.MUSIC, 1, true);
            AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
        }

        /// <summary>
        /// Unlike the two methods above, this one does not release the MUSIC group before starting
        /// its track.
        /// </summary>
        public static void PlayHighwayMusic()
        {
            // The stream is kept so SetMusicPitch can change this track's pitch later.
            AudioController.PlaySound("Racing 4", out highwayMusicAudioStream, StreamGroup.MUSIC, 1, true);

            if (MissionsController.CurrentMission == Mission.Taxi)
            {
                AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
            }
            else
            {
                AudioController.SetStreamsVolume(StreamGroup.MUSIC, PlayerPrefs.GetFloat("TempMusicVolume"));
            }
        }

        public static void OnNewMissionAvailable()
        {
            // AllowDuplicate(false) stops repeated notifications from stacking.
            AudioController.Play("mission_avaliable").Group(StreamGroup.FX).AllowDuplicate(false).Start();
        }

        public static void OnCarStarting()
        {
            AudioController.PlaySound("car_engine_turn_on", StreamGroup.FX, 1, false);
        }

        public static void OnMonsterLaunched()
        {
            AudioController.PlaySound("cookie_attack", StreamGroup.FX, 1, false);
        }

        #region Police Sounds
        /// <summary>
        /// PlayPoliceSiren and PlayPoliceSirenLoop both loop, at 0.6 and 0.3 volume;
        /// StopPoliceSiren stops both clip names, so it ends whichever of them was started.
        /// </summary>
        public static void PlayPoliceSiren()
        {
            AudioController.PlaySound("police_siren_long", StreamGroup.FX, 0.6f, true);
        }

        public static void PlayPoliceSirenLoop()
        {
            AudioController.PlaySound("police_siren_loop", StreamGroup.FX, 0.3f, true);
        }

        public static void StopPoliceSiren()
        {
            AudioController.StopSound("police_siren_loop");
            AudioController.StopSound("police_siren_long");
        }

        #endregion

        public static void PlayBeepSound()
        {
            // Random.Range with ints excludes the maximum, so this picks car_signal0 to
            // car_signal2.
            AudioController.PlaySound("car_signal" + UnityEngine.Random.Range(0, 3), StreamGroup.FX, 1, false);
        }

        public static void PlayBrakeSound()
        {
            AudioController.PlaySound("brake", StreamGroup.FX, 1, false);
        }

        public static void PlayCoinSound()
        {
            // A coin sound that is already playing is stopped and started again, so rapid pickups
            // don't overlap copies.
            if (_coinSound1 != null && _coinSound1.IsPlaying())
            {
                // Stopping the old stream and starting a new one differs from PlayCoinSound2 and
                // PlayCoinsSpendSound, which rewind the existing stream with Time(0); in both
                // branches the stored handle ends up pointing at the fresh stream.
                _coinSound1.Stop();
                _coinSound1 = AudioController.Play("coin_sound").Volume(0.7f).Start();
            }
            else
            {
                _coinSound1 = AudioController.Play("coin_sound").Volume(0.7f).Start();
            }
        }

        public static void PlayCoinSound2()
        {
            // On the first call the handle is null, so the else branch creates the stream; later
            // calls while it still plays only rewind it.
            if (_coinSound2 != null && _coinSound2.IsPlaying())
            {
                // This restarts the same stream from the beginning rather than starting a second
                // copy.
                _coinSound2.Time(0);
            }
            else
            {
                _coinSound2 = AudioController.Play("coin2").Start();
            }
        }

        public static void PlayCoinsSpendSound()
        {
            // Same restart-or-create pattern as PlayCoinSound2, for the coin-spending sound.
            if (_coinsSpendSound != null && _coinsSpendSound.IsPlaying())
            {
                _coinsSpendSound.Time(0);
            }
            else
            {
                _coinsSpendSound = AudioController.Play("coins_spend").Start();
            }
        }

        public static void PlayOpenDoorSound()
        {
            AudioController.PlaySound("door_opening", StreamGroup.FX, 1, false);
        }

        public static void PlayCloseDoorSound()
        {
            AudioController.PlaySound("closed_door", StreamGroup.FX, 1, false);
        }

        public static void PlayFailedOpenDoorSound()
        {
            AudioController.PlaySound("car failed open door", StreamGroup.FX, 1, false);
        }

        public static void PlayCarGasSound()
        {
            AudioController.PlaySound("engine_boost3", StreamGroup.FX, 1, false);
        }

        public static void PlayPassingCarSound()
        {
            AudioController.PlaySound("car_pass", StreamGroup.FX, 1, false);
        }

        public static void PlayCrashSound()
        {
            AudioController.PlaySound("car_crash", StreamGroup.FX, 1, false);
        }

        #region Ambient

        /// <summary>
        /// The ambient loop reuses the car_pass clip that PlayPassingCarSound plays once, so
        /// StopHighwayAmbient, which stops by that clip name, shares its target name with the
        /// one-shot.
        /// </summary>
        public static void PlayHighwayAmbient()
        {
            AudioController.PlaySound("car_pass", StreamGroup.AMBIENT, 0.7f, true);
        }

        public static void StopHighwayAmbient()
        {
            AudioController.StopSound("car_pass");
        }

        public static void PlayCityAmbient()
        {
            // Releasing the ambient group stops the highway ambience before the street loop
            // starts.
            AudioController.Release(StreamGroup.AMBIENT);
            AudioController.PlaySound("street_ambient", StreamGroup.AMBIENT, 0.5f, true);
        }

        #endregion

        private static readonly List<string> turningSounds = new List<string>()
    {
        "turn_sound 1",
        "turn_sound 2",
        "turn_sound 3"
    };

        /// <summary>
        /// Random.Range over 0 to Count picks any index of the three turn clips with equal chance,
        /// never out of range.
        /// </summary>
        public static void PlayCarTurnSound()
        {
            int rndIndex = UnityEngine.Random.Range(0, turningSounds.Count);
            AudioController.PlaySound(turningSounds[rndIndex], StreamGroup.FX, 1, false);
        }

        /// <summary>
        /// This does nothing until PlayHighwayMusic has stored a stream.
        /// </summary>
        public static void SetMusicPitch(float pitchValue)
        {
            if (highwayMusicAudioStream != null)
            {
                highwayMusicAudioStream.pitch = pitchValue;
            }
        }

        public static void PlayMissionCompleteSound()
        {
            // Picks tadam4 or tadam6 with equal chance.
            AudioController.PlaySound("tadam" + (UnityEngine.Random.Range(0, 2) == 0 ? "4" : "6"), StreamGroup.FX, 0.7f, false);
        }

        /// <summary>
        /// These return the clip length, so callers can time the next step to it.
        /// </summary>
        public static float PlayUFOAppearSound()
        {
            return AudioController.PlaySound("ufo_appearing", StreamGroup.FX, 1, false);
        }

        public static float PlayUFOStealSound()
        {
            return AudioController.PlaySound("alien_steals_sound", StreamGroup.FX, 1, false);
        }

        public static float PlayUFOMovingSound()
        {
            return AudioController.PlaySound("alien_moving_sound", StreamGroup.FX, 1, false);
        }

        public static float PlayUFOLightSound()
        {
            return AudioController.PlaySound("ufo_ambient", StreamGroup.FX, 1, false);
        }

        public static void PlayMonsterCookieSound()
        {
            // The int range excludes the maximum, so this gives cookie1 or cookie2.
            AudioController.PlaySound("cookie" + UnityEngine.Random.Range(1, 3), StreamGroup.FX, 1, false);
        }

        public static void PlayMonsterRobotSound()
        {
            AudioController.PlaySound("robot", StreamGroup.FX, 1, false);
        }

        public static void PlayMonsterGodzillaSound()
        {
            AudioController.PlaySound("dinosour", StreamGroup.FX, 1, false);
        }

        public static void PlayMoneyBagPicked()
        {
            AudioController.PlaySound("moneybag_pikcup", StreamGroup.FX, 1, false);
        }

        public static void PlayBarelPicked()
        {
            AudioController.PlaySound("PickUpWaterBarrel", StreamGroup.FX, 1, false);
        }

        public static void PlayMoneyBagUI()
        {
            AudioController.PlaySound("money_sound", StreamGroup.FX, 1, false);
        }

        public static void PlayCarChangingSound()
        {
            AudioController.PlaySound("CarChangingSound", StreamGroup.FX, 1, false);
        }

        /// <summary>
        /// Both calls release their group before starting, so calling this again replaces the music
        /// and ambience rather than adding to them.
        /// </summary>
        public static void PlayDeffaultSounds()
        {
            PlayBackgroundMusic();
            PlayCityAmbient();
        }

        static RandomList<string> personRescueSounds;

        static RandomList<string> fearEmotions;

        /// <summary>
        /// These voice clips go to the VOICE group, so while one plays PlayTutorialTurnTip skips
        /// its hint.
        /// </summary>
        public static void PlayHappyEmotion()
        {
            AudioController.Play(happyEmotions.Get()).Group(StreamGroup.VOICE).Start();
        }

        public static void PlayFearEmotion()
        {
            AudioController.Play(fearEmotions.Get()).Group(StreamGroup.VOICE).Start();
        }

        static RandomList<string> happyEmotions;

        public static void PlayTaxiDestinationPhrase(CityDistricts destinationDistrict, bool voiseMale)
        {
            // An opening phrase kmv-1 to kmv-4 (or kfv- for a female voice). Its length schedules
            // the district phrase so the two don't overlap.
            float PhraseLength = AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + UnityEngine.Random.Range(1, 5), StreamGroup.VOICE, 1, false);

            // DOTween's DelayedCall runs the lambda after PhraseLength seconds; for a male voice
            // to Beach this plays kmv-1 to kmv-4 first and then kmv-11. The district clip number
            // is chosen when the callback runs.
            DG.Tweening.DOVirtual.DelayedCall(PhraseLength, () =>
            {
                AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + GetDistrictPhraseString(destinationDistrict), StreamGroup.VOICE, 1, false);
            });
        }

        /// <summary>
        /// Maps a district to its voice clip number. Some districts choose between two clips, e.g.
        /// Port gives 5 or 6. Any district not listed gives 17 or 18.
        /// </summary>
        static string GetDistrictPhraseString(CityDistricts district)
        {
            if (district == CityDistricts.Beach)
                return "11";
            if (district == CityDistricts.Building)
                return "8";
            if (district == CityDistricts.BusinessCenter)
                return "15";
            // The int range excludes 14, so Cottages gives clip 12 or 13.
            if (district == CityDistricts.Cottages)
                return UnityEngine.Random.Range(12, 14).ToString();
            if (district == CityDistricts.Farm)
                return "10";
            if (district == CityDistricts.Industrial)
                return "7";
            if (district == CityDistricts.OldTown)
                return "14";
            if (district == CityDistricts.Park)
                return "16";
            if (district == CityDistricts.Port)
                return UnityEngine.Random.Range(5, 7).ToString();
            return UnityEngine.Random.Range(17, 19).ToString();
        }

        public static void PlayTaxiCustomerFinalPhrase(bool voiseMale)
        {
            // Final phrase clip 19 to 22.
            AudioController.PlaySound("k" + (voiseMale ? "m" : "f") + "v-" + UnityEngine.Random.Range(19, 23), StreamGroup.VOICE, 1, false);
        }

        public static void PlayShootSound()
        {
            AudioController.PlaySound("gun_shot", StreamGroup.FX, 1, false);
        }
        /// <summary>
        /// The coroutine handle is not kept, so a run can only end by its own timer; overlapping
        /// calls each run their own loop.
        /// </summary>
        public static void PlayCameraSoundForSeconds(float time)
        {
            instance.StartCoroutine(instance.CameraSoundRepeatCoroutine(time));
        }

        /// <summary>
        /// Each repeat waits the clip length minus a random -0.1 to 0.6 s, so shots may overlap
        /// slightly. A clip under 0.6 s can give a zero or negative delay that never advances
        /// timer, and the loop would not end.
        /// </summary>
        private IEnumerator CameraSoundRepeatCoroutine(float time)
        {
            float timer = 0;
            while (timer < time)
            {
                float soundLength = AudioController.PlaySound("photo_sound", StreamGroup.FX, 1, false);
                // Worked case: a 1.0 s clip and a random 0.2 give a 0.8 s delay; with time 2 the
                // shots start at 0, 0.8 and 1.6, timer reaches 2.4 and the loop ends after three
                // shots.
                float randomDelay = soundLength - UnityEngine.Random.Range(-0.1f, 0.6f);
                timer += randomDelay;
                yield return new WaitForSeconds(randomDelay);
            }
        }

        public static void PlayCameraSound()
        {
            AudioController.PlaySound("photo_sound", StreamGroup.FX, 1, false);
        }

        /// <summary>
        /// This loop starts without releasing MUSIC first, and no method here stops it by name.
        /// </summary>
        public static void PlayPolicePatrollingMusic()
        {
            AudioController.PlaySound("police patrolling music", StreamGroup.MUSIC, 1, true);
        }

        public static void PlayLongCarStartEngineSound()
        {
            AudioController.PlaySound("car_long_turnon_and_go", StreamGroup.FX, 1, false);
        }

        public static void PlayCarStartEngineSound()
        {
            AudioController.PlaySound("car_turnon_and_go", StreamGroup.FX, 1, false);
        }

        public static void PlayAlarmSound()
        {
            AudioController.PlaySound("alarm", StreamGroup.FX, 1, false);
        }

        public static void PlayBankAlarmSound()
        {
            AudioController.PlaySound("bank alarm", StreamGroup.FX, 1, false);
        }

        /// <summary>
        /// FireMissionController plays this for each odd-numbered rescued animal and the rhino cry
        /// for each even-numbered one.
        /// </summary>
        public static void PlayPandaLaughtSound()
        {
            AudioController.PlaySound("panda_happiness", StreamGroup.FX, 1, false);
        }

        public static void PlayPutMoneyBagSound()
        {
            AudioController.PlaySound("moneybag_putdown", StreamGroup.FX, 1, false);
        }

        public static void PlayRhinoCrySound()
        {
            AudioController.PlaySound("rhino_crying", StreamGroup.FX, 1, false);
        }

        /// <summary>
        /// Built with the Play chain and no Group call, so the group is left to AudioController;
        /// the fire mission waits ladderTime after it before raising the ladder.
        /// </summary>
        public static void PlayFireCarSideMovingSound()
        {
            AudioController.Play("firecar_side_moving").Volume(0.8f).Start();
        }

        public static void PlayFireRescueLadderMovingSound()
        {
            AudioController.Play("fire_ladder_moving").Start();
        }

        /// <summary>
        /// Two sounds start together: the descent effect and a rescue voice drawn from the pool
        /// built in Awake; the fire mission calls this once per animal and then waits rescueTime.
        /// </summary>
        public static void PlayPersonDescentsLadderSound()
        {
            AudioController.Play("person_descents_ladder").Start();
            AudioController.Play(personRescueSounds.Get()).Start();
        }

        /// <summary>
        /// Played by the fire mission only when the fire reaches zero, just before its success
        /// callback.
        /// </summary>
        public static void PlayWellDoneBuzzer()
        {
            AudioController.Play("WellDoneSound").Start();
        }

        /// <summary>
        /// A low-volume loop; the fire mission starts it once each time the pointer goes down and
        /// stops it when the pointer goes up or the mission ends, so it does not restart every
        /// frame.
        /// </summary>
        public static void StartHoseSound()
        {
            AudioController.PlaySound("water_from_hose", StreamGroup.FX, 0.25f, true);
        }

        public static void StopHoseSound()
        {
            AudioController.StopSound("water_from_hose");
        }

        /// <summary>
        /// The burning loop runs from the start of the fire fight until StopFireSound at its end,
        /// whether the mission succeeds or fails.
        /// </summary>
        public static void StartFireSound()
        {
            AudioController.PlaySound("fire_burning", StreamGroup.FX, 0.25f, true);
        }

        public static void StopFireSound()
        {
            AudioController.StopSound("fire_burning");
        }

        public static void StartScreaming()
        {
            // A loop already running is stopped first, so StopScreaming always ends the only one.
            if (instance.screamingCoroutine != null)
            {
                instance.StopCoroutine(instance.screamingCoroutine);
            }
            // The coroutine is started on the instance, so it keeps looping until it is stopped or
            // the handler's object is disabled or destroyed.
            instance.screamingCoroutine = instance.StartCoroutine(instance.ScreamingCoroutine());
        }

        /// <summary>
        /// Loops forever, playing crying0 to crying2 back to back until StopScreaming.
        /// </summary>
        IEnumerator ScreamingCoroutine()
        {
            float soundLength = 0;
            while (true)
            {
                soundLength = AudioController.PlaySound("crying" + Random.Range(0, 3), StreamGroup.FX, 0.25f, false);
                // Waiting the reported clip length before choosing the next one plays the cries
                // back to back without overlap.
                yield return new WaitForSeconds(soundLength);
            }
        }

        public static void StopScreaming()
        {
            // Throws if StartScreaming has never run, because the handle is null.
            instance.StopCoroutine(instance.screamingCoroutine);
        }

        /// <summary>
        /// The fire mission stops this siren as the fire fight begins, before its burning and
        /// screaming sounds start.
        /// </summary>
        public static void StartFireCarSiren()
        {
            AudioController.PlaySound("siren", StreamGroup.FX, 0.2f, true);
        }

        public static void StopFireCarSiren()
        {
            AudioController.StopSound("siren");
        }

        public static void PlayCarBrakeSound()
        {
            AudioController.PlaySound("car_brake", StreamGroup.FX, 1, false);
        }

        public static void PlayTutorialTouchTip()
        {
            AudioController.PlaySound("hp-32", StreamGroup.VOICE, 1, false);
        }

        public static void PlayTutorialAxcelTip()
        {
            AudioController.PlaySound("hp-33", StreamGroup.VOICE, 1, false);
        }

        public static void PlayTutorialTurnTip(TutorialController.TurnDirection turnDirection)
        {
            // The hint is skipped while any voice line plays, so a turn tip doesn't talk over
            // other speech.
            if (!AudioController.GetGroup(StreamGroup.VOICE).IsSoundPlayingAny())
            {
                // Only Left gets hp-35; every other TurnDirection value plays hp-34.
                if (turnDirection == TutorialController.TurnDirection.Left)
                {
                    AudioController.PlaySound("hp-35", StreamGroup.VOICE, 1, false);
                }
                else
                {
                    AudioController.PlaySound("hp-34", StreamGroup.VOICE, 1, false);
                }
            }

        }

        public static void PlayTutorialCoinsCollectTip()
        {
            AudioController.PlaySound("hp-36", StreamGroup.VOICE, 1, false);
        }

        public static void PlayTutorialTaxiTip()
        {
            // AllowDuplicate(false) keeps a repeated tip from replaying over itself.
            AudioController.Play("hp-37").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
        }

        /// <summary>
        /// Same no-duplicate VOICE pattern as the taxi tip, for the police tip.
        /// </summary>
        public static void PlayTutorialPoliceTip()
        {
            AudioController.Play("hp-39").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
        }

        public static void PlayTutorialFirefightTip()
        {
            AudioController.Play("hp-38").Group(StreamGroup.VOICE).AllowDuplicate(false).Start();
        }
    }
}
