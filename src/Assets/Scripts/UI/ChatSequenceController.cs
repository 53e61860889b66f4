/*
 * Reveals a list of message GameObjects one at a time on a coroutine, waiting a per-message delay,
 * then switches a bound panel root to its second child view through PanelBinder and fires
 * onSequenceCompleted. Enabling the object recollects the children, optionally hides everything,
 * shows the panel's default child and starts a run; disabling stops the run and restores a button
 * hidden for the chat. A run starts at the first inactive message, so messages left visible
 * (restartOnEnable off) are not replayed. The optional button is hidden when a run starts and put
 * back to its first captured active state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace DALDARIO.UI
{
	public class ChatSequenceController : MonoBehaviour
	{
		[Header("Messages (display order)")]
		[Tooltip("Messages will be shown in this order. Leave empty and enable Auto Collect to use children of the parent.")]
		public List<GameObject> messages = new List<GameObject>();

		[Header("Container (optional)")]
		[Tooltip("Parent transform that contains the message GameObjects as children. Defaults to this transform.")]
		public Transform messagesParent;

		[Header("Delays per message (seconds)")]
		[Tooltip("Delay before showing each message. Index 0 is ignored and forced to 0.")]
		public List<float> perMessageDelaySeconds = new List<float>();

		/// <summary>
		/// Example with delays [1,2,3] and three messages: BeforeEachMessage shows 0 at once, waits
		/// 2, shows 1, waits 3, shows 2; BetweenMessages shows 0, waits 1, shows 1, waits 2, shows
		/// 2, and the last entry is unused.
		/// </summary>
		public enum DelayMappingMode
		{
			BeforeEachMessage,
			BetweenMessages
		}

		[Header("Delay Mapping")]
		[Tooltip("How to interpret the delay list: BeforeEachMessage = Delay[i] is before Message[i]; BetweenMessages = Delay[i] is between Message[i] and Message[i+1].")]
		public DelayMappingMode delayMapping = DelayMappingMode.BeforeEachMessage;

		[Header("Behaviour")]
		[Tooltip("Automatically collect all direct children from the parent as messages.")]
		public bool autoCollectChildren = true;

		[Tooltip("Hide all messages on Awake before starting the sequence.")]
		public bool hideAllAtStart = true;

		[Tooltip("Automatically start the sequence on OnEnable.")]
		public bool startOnEnable = true;

		[Tooltip("When enabled, the chat resets on each OnEnable and starts from the beginning.")]
		public bool restartOnEnable = true;

		[Header("PanelBinder Integration (optional)")]
		[Tooltip("Panel-Root (aus PanelBinder.Bindings), dessen Default-/SecondChild je nach Chat-Status angezeigt wird.")]
		public GameObject assignedPanelRoot;

		[Tooltip("Beim Start des Chats das DefaultChild anzeigen; nach Abschluss auf SecondChild umschalten.")]
		public bool controlPanelChildViews = true;

		[Tooltip("Optionaler Button, der das Panel wieder auf das DefaultChild zurücksetzt.")]
		public Button resetToDefaultButton;

		[Header("UI während Chat (optional)")]
		[Tooltip("Dieses GameObject (z.B. ein Button) wird beim Start des Chats ausgeblendet und beim Schließen/Zurückkehren wieder eingeblendet.")]
		public GameObject buttonToHideDuringChat;
		[Tooltip("Beim Schließen den ursprünglichen Aktivzustand wiederherstellen (statt immer auf Aktiv=true zu setzen).")]
		public bool restoreButtonInitialActiveState = true;

		[Header("Events")]
		[Tooltip("Event wird ausgelöst, wenn die Chat-Sequenz vollständig durchgelaufen ist.")]
		public UnityEvent onSequenceCompleted;

		/// <summary>
		/// Null whenever no run is pending; StopSequence and CompleteSequence both clear it, and
		/// IsRunning reads it.
		/// </summary>
		private Coroutine _run;
		/// <summary>
		/// Set inside RunSequence so StartSequence can tell that the coroutine already finished
		/// during the StartCoroutine call itself.
		/// </summary>
		private bool _sequenceEnded;
		/// <summary>
		/// Captured once on the first hide and never cleared, so every restore returns to the state
		/// seen before the first chat.
		/// </summary>
		private bool? _buttonInitialActiveState;

		public bool IsRunning { get { return _run != null; } }

		/// <summary>
		/// Editor callback on adding or resetting the component: defaults the container to this
		/// transform and fills the lists from it.
		/// </summary>
		void Reset()
		{
			messagesParent = transform;
			AutoFillFromParent();
			SyncDelaysList();
		}

		void OnValidate()
		{
			SyncDelaysList();
		}

		/// <summary>
		/// The container must default before collecting, and messages are hidden before the panel's
		/// default child is shown.
		/// </summary>
		void Awake()
		{
			if (messagesParent == null)
			{
				messagesParent = transform;
			}

			if (autoCollectChildren)
			{
				AutoFillFromParent();
			}

			if (hideAllAtStart)
			{
				SetAllActive(false);
			}

			// 初始显示第一个子物件
			TryShowDefaultChild();

			// 添加重置按钮监听器
			if (resetToDefaultButton != null)
			{
				resetToDefaultButton.onClick.AddListener(ResetAssignedPanelToDefault);
			}
		}

		/// <summary>
		/// With restartOnEnable, ResetAll hides all messages so the run begins at message 0;
		/// without it, messages already shown stay visible and the run resumes after them.
		/// </summary>
		void OnEnable()
		{
			if (autoCollectChildren)
			{
				AutoFillFromParent();
			}

			if (restartOnEnable)
			{
				ResetAll();
			}

			// 每次启用时确保显示第一个子物件
			TryShowDefaultChild();

			if (startOnEnable)
			{
				StartSequence();
			}
		}

		void OnDisable()
		{
			// Clears _run so IsRunning reports false once the object is disabled.
			StopSequence();
			if (restartOnEnable)
			{
				SetAllActive(false);
			}

			// Restore UI button visibility when chat is hidden
			RestoreButtonAfterChat();
		}

		void OnDestroy()
		{
			if (resetToDefaultButton != null)
			{
				resetToDefaultButton.onClick.RemoveListener(ResetAssignedPanelToDefault);
			}
		}

		public void StartSequence()
		{
			if (_run != null)
			{
				StopCoroutine(_run);
			}
			// Messages are not hidden here, so calling this while messages are visible continues
			// from the first hidden one.
			HideButtonForChat();
			_sequenceEnded = false;
			// StartCoroutine runs RunSequence up to its first yield; if it never waits (empty
			// list, all visible, or all delays zero) CompleteSequence has already run, and storing
			// the handle would leave IsRunning true.
			Coroutine run = StartCoroutine(RunSequence());
			// A sequence that ended without waiting is not running anymore
			_run = _sequenceEnded ? null : run;
		}

		public void StopSequence()
		{
			if (_run != null)
			{
				StopCoroutine(_run);
				_run = null;
			}
		}

		/// <summary>
		/// Unlike StopSequence, this also hides every message, resets the panel and restores the
		/// button.
		/// </summary>
		public void ResetAll()
		{
			Debug.Log("ChatSequenceController.ResetAll: Resetting chat sequence and panels");
			StopSequence();
			SetAllActive(false);

			// 重置面板到默认子对象
			if (controlPanelChildViews && assignedPanelRoot != null)
			{
				Debug.Log("ChatSequenceController.ResetAll: Also resetting panel to default child");
				ResetAssignedPanelToDefault();
			}

			// Ensure the UI button is shown again if we had hidden it
			RestoreButtonAfterChat();
		}

		private IEnumerator RunSequence()
		{
			// Basic guard
			if (messages == null || messages.Count == 0)
			{
				_sequenceEnded = true;
				yield break;
			}

			// Ensure array lengths match
			SyncDelaysList();

			// Continue with the next message if the user reopened the chat mid-run
			int firstIndex = FindFirstInactiveMessageIndex();
			// Every message is visible, so the run completes at once without waiting.
			if (firstIndex < 0)
			{
				// All already active; complete immediately
				CompleteSequence();
				yield break;
			}

			if (delayMapping == DelayMappingMode.BeforeEachMessage)
			{
				// Delay[i] is BEFORE Message[i]; delay applies inclusively to each index
				for (int index = firstIndex; index < messages.Count; index++)
				{
					// Negative delays are clamped to zero.
					float delay = Mathf.Max(0f, perMessageDelaySeconds[index]);
					// Index 0 is always immediate regardless of any provided value
					if (index == 0)
					{
						delay = 0f;
					}

					if (delay > 0f)
					{
						yield return new WaitForSeconds(delay);
					}

					SafeSetActive(messages[index], true);
				}
			}
			else // BetweenMessages
			{
				// First message shows immediately
				if (firstIndex == 0)
				{
					SafeSetActive(messages[0], true);
					// Starting at 1 keeps index - 1 valid for the delay lookup below.
					firstIndex = 1;
				}

				for (int index = firstIndex; index < messages.Count; index++)
				{
					float delayAfterPrev = Mathf.Max(0f, perMessageDelaySeconds[index - 1]);
					if (delayAfterPrev > 0f)
					{
						yield return new WaitForSeconds(delayAfterPrev);
					}

					SafeSetActive(messages[index], true);
				}
			}

			CompleteSequence();
		}

		/// <summary>
		/// Null entries count as inactive and are returned; SafeSetActive skips them, but the run
		/// still waits their delay.
		/// </summary>
		private int FindFirstInactiveMessageIndex()
		{
			if (messages == null)
			{
				return -1;
			}
			for (int i = 0; i < messages.Count; i++)
			{
				GameObject go = messages[i];
				if (go == null || !go.activeSelf)
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// State is cleared before the panel switch and the event, so listeners already see
		/// IsRunning as false and may start a new run.
		/// </summary>
		private void CompleteSequence()
		{
			_run = null;
			_sequenceEnded = true;

			// 切换到第二个子物件
			Debug.Log($"ChatSequenceController.RunSequence: Sequence completed. controlPanelChildViews={controlPanelChildViews}");
			if (controlPanelChildViews)
			{
				TryShowSecondChild();
			}

			// Invoke completion event
			if (onSequenceCompleted != null)
			{
				Debug.Log("ChatSequenceController.RunSequence: Firing onSequenceCompleted event");
				onSequenceCompleted.Invoke();
			}
			else
			{
				Debug.Log("ChatSequenceController.RunSequence: No onSequenceCompleted event listeners");
			}
		}

		/// <summary>
		/// Replaces any manually assigned list with every direct child in hierarchy order, inactive
		/// ones included.
		/// </summary>
		private void AutoFillFromParent()
		{
			if (messagesParent == null)
			{
				return;
			}

			messages.Clear();
			for (int i = 0; i < messagesParent.childCount; i++)
			{
				Transform child = messagesParent.GetChild(i);
				if (child != null)
				{
					messages.Add(child.gameObject);
				}
			}

			SyncDelaysList();
		}

		/// <summary>
		/// The parent's children are used only when the list itself is null.
		/// </summary>
		private void SetAllActive(bool active)
		{
			if (messages != null)
			{
				for (int i = 0; i < messages.Count; i++)
				{
					SafeSetActive(messages[i], active);
				}
			}
			else if (messagesParent != null)
			{
				for (int i = 0; i < messagesParent.childCount; i++)
				{
					SafeSetActive(messagesParent.GetChild(i)?.gameObject, active);
				}
			}
		}

		/// <summary>
		/// Skips null objects and objects already in the requested state.
		/// </summary>
		private void SafeSetActive(GameObject go, bool active)
		{
			if (go != null && go.activeSelf != active)
			{
				go.SetActive(active);
			}
		}

		/// <summary>
		/// Example in BeforeEachMessage mode: three messages and delays [5] grow to [5,0,0], then
		/// index 0 is forced, giving [0,0,0]; four delays for two messages are cut to two.
		/// </summary>
		private void SyncDelaysList()
		{
			int count = messages != null ? messages.Count : 0;

			// Ensure list is non-null
			if (perMessageDelaySeconds == null)
			{
				perMessageDelaySeconds = new List<float>(count);
			}

			// Grow
			while (perMessageDelaySeconds.Count < count)
			{
				perMessageDelaySeconds.Add(0f);
			}

			// Shrink
			if (perMessageDelaySeconds.Count > count)
			{
				perMessageDelaySeconds.RemoveRange(count, perMessageDelaySeconds.Count - count);
			}

			// Enforce index 0 = 0
			if (delayMapping == DelayMappingMode.BeforeEachMessage && perMessageDelaySeconds.Count > 0)
			{
				perMessageDelaySeconds[0] = 0f;
			}
		}

		/// <summary>
		/// 尝试显示面板的默认子对象（开始Chat时调用）
		/// </summary>
		private void TryShowDefaultChild()
		{
			Debug.Log($"ChatSequenceController.TryShowDefaultChild: controlPanelChildViews={controlPanelChildViews} assignedPanelRoot={(assignedPanelRoot?.name ?? "<null>")}");

			// Without a panel root or with child control off, the panel is left untouched.
			if (!controlPanelChildViews || assignedPanelRoot == null)
			{
				return;
			}

			Debug.Log($"ChatSequenceController.TryShowDefaultChild: Calling PanelBinder.ResetPanelToDefault with panelRoot '{assignedPanelRoot.name}'");
			PanelBinder.ResetPanelToDefault(assignedPanelRoot);
		}

		/// <summary>
		/// 尝试显示面板的第二个子对象（Chat完成时调用）
		/// </summary>
		private void TryShowSecondChild()
		{
			Debug.Log($"ChatSequenceController.TryShowSecondChild: controlPanelChildViews={controlPanelChildViews} assignedPanelRoot={(assignedPanelRoot?.name ?? "<null>")}");

			if (!controlPanelChildViews || assignedPanelRoot == null)
			{
				return;
			}

			Debug.Log($"ChatSequenceController.TryShowSecondChild: Calling PanelBinder.SetPanelChildView with panelRoot '{assignedPanelRoot.name}' to Second");
			PanelBinder.SetPanelChildView(assignedPanelRoot, PanelBinder.PanelChildView.Second);
		}

		/// <summary>
		/// 手动方法：重置面板到默认子对象
		/// 可以被Button在Inspector中绑定调用
		/// </summary>
	    public void ResetAssignedPanelToDefault()
	    {
	        Debug.Log($"ChatSequenceController.ResetAssignedPanelToDefault: Resetting panel assignedPanelRoot=" + (assignedPanelRoot?.name ?? "<null>"));

	        if (assignedPanelRoot == null)
	        {
	            Debug.LogWarning("ChatSequenceController.ResetAssignedPanelToDefault: No assignedPanelRoot set!");
	            return;
	        }

	        Debug.Log($"ChatSequenceController.ResetAssignedPanelToDefault: Calling PanelBinder.ResetPanelToDefault for '{assignedPanelRoot.name}'");
	        PanelBinder.ResetPanelToDefault(assignedPanelRoot);

	        // Restore UI button when manually resetting
	        RestoreButtonAfterChat();
	    }

	    // Hide UI button for the duration of the chat
	    private void HideButtonForChat()
	    {
	        if (buttonToHideDuringChat == null)
	        {
	            return;
	        }
	        
	        // Capture the initial state once before hiding
	        if (!_buttonInitialActiveState.HasValue)
	        {
	            _buttonInitialActiveState = buttonToHideDuringChat.activeSelf;
	        }
	        
	        if (buttonToHideDuringChat.activeSelf)
	        {
	            buttonToHideDuringChat.SetActive(false);
	        }
	    }

	    // Restore UI button after chat is finished or closed
	    private void RestoreButtonAfterChat()
	    {
	        if (buttonToHideDuringChat == null)
	        {
	            return;
	        }

	        // With restoring off or nothing captured yet, the fallback below simply forces the
	        // button active.
	        if (restoreButtonInitialActiveState && _buttonInitialActiveState.HasValue)
	        {
	            // Always restore to initial state if available
	            if (buttonToHideDuringChat.activeSelf != _buttonInitialActiveState.Value)
	            {
	                buttonToHideDuringChat.SetActive(_buttonInitialActiveState.Value);
	            }
	        }
	        else
	        {
	            // Fallback: only restore if currently hidden
	            if (!buttonToHideDuringChat.activeSelf)
	            {
	                buttonToHideDuringChat.SetActive(true);
	            }
	        }
	    }
	}
}
