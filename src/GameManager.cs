/*
 * Runs the end-of-match flow: the pause state, victory and defeat screens, a resumable defeat and
 * the result window. EndGame starts a coroutine that waits an optional delay, then fires
 * OnWinEvent or OnLoseEvent, locks player control, shows the matching screen and frees the cursor.
 * In network play the host broadcasts a win code, and non-host clients run the same coroutine from
 * NetworkMainController.OnWin. TemporaryEndGame and ContinueGame form a pair: they share the
 * defeat animator and a delayed tween that hands control back.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
// ReSharper disable all

namespace Solrovik
{
    public sealed class GameManager : Singleton<GameManager>
    {
        /// <summary>
        /// Static, so any code can read the last pause state set without holding the instance.
        /// </summary>
        public static bool              IsPause { get; private set; }
        
        [Header("UI")] 
        public float                    delayBeforeVictoryScreen;
        public GameObject               victoryScreen;
        public GameObject               defeatScreen;
        public GameObject               statisticWindow;
        public GameObject               defeatNetText;
        
        [Space(10f)]
        public Text                     waveScoreText;         
        public Text                     getRewardText;         
        public Text                     killScoreText;
        public Text                     ressurectionCount;
        
        public Button                   MainMenuButton;

        public UnityEvent               OnWinEvent  = new UnityEvent();
        public UnityEvent               OnLoseEvent = new UnityEvent();
        
        private Tween                   _continueControlTween;
        
        public  List<GameObject>        buildingPrefabs;
        
        private PlayerState             _playerState;
        private Animator                _defeatScreenAnimator;
        
        private void Awake()
        {
            Initialize();
            // Time.timeScale is global and outlives scenes, so it is reset here in case an earlier
            // scene left the game paused.
            SetPauseState(false);
            
            // Only non-host clients listen for the win event; the host reaches the win screen by
            // calling EndGame itself.
            if (NetworkMainController.IsPlayingNet && !NetworkMainController.IsHost)
            {
                NetworkMainController.OnWin += OnWinOverNet;
            }
        }

        private void OnDestroy()
        {
            // Kills a pending ContinueControl call so it cannot run after this object is
            // destroyed.
            _continueControlTween?.Kill();
            // Removing a handler that was never added does nothing for a C# event, so hosts and
            // offline games can run this line too.
            NetworkMainController.OnWin -= OnWinOverNet;
        }
        
        public void                     Initialize()
        {
            victoryScreen.SetActive(false);
            defeatScreen.SetActive(false);
            statisticWindow.SetActive(false);
            _defeatScreenAnimator = defeatScreen.GetComponentInChildren<Animator>(true);
            
            if (MainMenuButton)
            {
                MainMenuButton.gameObject.SetActive(false);
            }
        }

        public void                     SetPauseState(bool value)
        {
            IsPause                 = value;
            // WaitForSeconds counts scaled time, so while paused the victory delay does not run
            // down.
            Time.timeScale          = IsPause ? 0f : 1f;
        }

        public void                     EndGame(bool isVictory)
        {
            // A victory waits delayBeforeVictoryScreen seconds; a defeat passes zero seconds.
            var time = isVictory ? delayBeforeVictoryScreen : 0f;
            StartCoroutine(StartTimerBeforeWinScreen(time, isVictory));
            
            if (NetworkMainController.IsPlayingNet && NetworkMainController.IsHost && isVictory)
                NetworkMainController.CallSimplePhotonEvent(NetworkMainController.WIN_CODE, "");
        }

        private void                    OnWinOverNet()
        {
            StartCoroutine(StartTimerBeforeWinScreen(delayBeforeVictoryScreen, true));
        }
        
        public void                     TemporaryEndGame()
        {
            WindowManager.Instance.UnsubcribeAll();
            // Input stays locked until ContinueGame's delayed ContinueControl releases it.
            PlayerController.Instance.IsControlLocked = true;
            
            defeatScreen?.SetActive(true);
            
            DisplayResult();
            
            defeatNetText.SetActive(true);
            // Plays the death animation, which ContinueGame later plays back as
            // "AnimationResurrect".
            _defeatScreenAnimator.Play("AnimationDead");
            
            MainMenuButton.gameObject.SetActive(true);
            
            // A confined, visible cursor lets the player use the screen's buttons; ContinueGame
            // sets the cursor back to locked and hidden.
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
        }
        
        public void                     ContinueGame()
        {
            WindowManager.Instance.SubscribeAllAgain();
            _defeatScreenAnimator.Play("AnimationResurrect");
            // The defeat screen stays up and control stays locked until ContinueControl runs 1.2
            // seconds later.
            _continueControlTween = DOVirtual.DelayedCall(1.2f, ContinueControl);
            
            MainMenuButton.gameObject.SetActive(false);
            
            defeatNetText.SetActive(false);
            statisticWindow.SetActive(false);
            
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        
        private void                    ContinueControl()
        {
            defeatScreen?.SetActive(false);
            PlayerController.Instance.IsControlLocked = false;
        }

        public void                     DisplayResult()
        {
            // Shows the per-game counters, not the saved lifetime totals.
            killScoreText.text = $"{StatisticsManager.AmountKilledEnemiesForGame}";
            getRewardText.text = $"{StatisticsManager.AmountEarnedMoneysForGame}";
            
            statisticWindow.SetActive(true);
        }
        
        private IEnumerator             StartTimerBeforeWinScreen(float seconds, bool isVictory)
        {
            yield return new WaitForSeconds(seconds);

            // Unsubscribes window handling before the events fire and control is locked.
            WindowManager.Instance.UnsubcribeAll();

            if (isVictory)
            {
                OnWinEvent.Invoke();
            }
            else
            {
                OnLoseEvent.Invoke();
            }

            // Locks control after the win or lose handlers have run, on the same frame.
            PlayerController.Instance.IsControlLocked = true;
        
            victoryScreen?.SetActive(isVictory);
            defeatScreen?.SetActive(!isVictory);
            MainMenuButton.gameObject.SetActive(true);
            
            _defeatScreenAnimator.Play("AnimationDead");
            
            Cursor.lockState = CursorLockMode.Confined;
            Cursor.visible = true;
            
            StopCoroutine(StartTimerBeforeWinScreen(seconds, isVictory));
        }
    }
}
