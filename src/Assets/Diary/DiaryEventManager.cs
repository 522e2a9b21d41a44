/*
 * Runs the diary event screen: PlayEvent forces the pause menu, clears the right panel, swaps the
 * left illustration with a fade and hands control to the event's behaviour. Behaviours then fill
 * the right panel through AddTextBlock and AddButtonChoice; every element passes through
 * RegisterNewElement, so spawnedEventElements tracks all of them and the layout is rebuilt at
 * once. HideCurrentEvent fades those elements out and destroys them. A single instance is kept in
 * Instance, which DiaryEventAPI and event scripts reach for.
 */
using System.Collections.Generic;
using Cysharp.Threading.Tasks;
using DG.Tweening;
using DisplayScripts;
using UnityEngine;
using TMPro;
using UnityEngine.UI;

public class DiaryEventManager : MonoBehaviour
{
	[SerializeField]
	private RectTransform leftIllustrationParent;

	[SerializeField]
	private RectTransform rightPanel;

	[SerializeField]
	private TextMeshProUGUI textBlockPrefab;

	[SerializeField]
	private GameObject buttonChoicePrefab;

	private List<GameObject> spawnedEventElements = new List<GameObject>();

	public CardSelectionMenu cardSelectionMenu;

	private DiaryEventInstance currentEvent;
	
	public static DiaryEventManager Instance { get; private set; }
	
	private void Awake()
	{
		if (Instance == null)
		{
			Instance = this;
			return;
		}
		
		// Destroy(this) removes only this duplicate component, not its GameObject.
		Destroy(this);
	}
	
	public void DebugTestEvent(DiaryEventScriptableObject eventScriptableObject)
	{
		var diaryEvent = new DiaryEventInstance(eventScriptableObject, null);
		PlayEvent(diaryEvent);
	}
	
	/// <summary>
	/// async void: callers cannot await the event, and the method returns at the first await.
	/// </summary>
	public async void PlayEvent(DiaryEventInstance diaryEvent)
	{
		PauseMenuManager.instance.ShouldForcePause = true;
		ClearRightPanel();
		// we're trying to avoid the edge case where the player mashes the continue button when the transition d screen is faded out.
		await UniTask.WaitUntil(() => rightPanel.gameObject.activeInHierarchy);
		
		// The check uses the data's illustration, while the loaded sprite comes from Illustration,
		// which may be the behaviour's own.
		if (diaryEvent.EventData.Illustration != null)
			LoadIllustration(diaryEvent.Illustration);
		currentEvent = diaryEvent;
		
		if (diaryEvent?.EventEffect != null)
			await diaryEvent.EventEffect.PlayEvent();

	}

	async void LoadIllustration(Sprite illustration)
	{
		// SetUpdate(true) runs the fades on unscaled time, so they still play while the game is
		// force-paused; the sprite is swapped only after the 0.25 s fade-out ends.
		await leftIllustrationParent.GetComponent<CanvasGroup>().DOFade(0, 0.25f).From(1f).SetUpdate(true).AsyncWaitForCompletion();

		leftIllustrationParent.GetComponentInChildren<Image>().sprite = illustration;
		
		leftIllustrationParent.GetComponent<CanvasGroup>().DOFade(1f, 0.25f).From(0).SetUpdate(true);
	}
	
	public async UniTask HideCurrentEvent()
	{
		// Fades elements one after another from last to first; the count check skips an index if
		// the list shrank during an earlier await.
		for (int i = spawnedEventElements.Count - 1; i >= 0; i--)
		{
			if (spawnedEventElements.Count > i)
				await spawnedEventElements[i].GetComponent<CanvasGroup>().DOFade(0, 0.25f).From(1).SetUpdate(true).AsyncWaitForCompletion();
		}
		
		ClearRightPanel();
	}
	
	private void ClearRightPanel()
	{
		foreach (GameObject element in spawnedEventElements)
		{
			Destroy(element);
		}
		
		spawnedEventElements.Clear();
	}
	
	/// <returns> The text block game object.</returns>
	public GameObject AddTextBlock(UnityEngine.Localization.LocalizedString text, float fontSizeMultiplier)
	{
		var textBlock = Instantiate(textBlockPrefab, rightPanel);
		textBlock.text = text.GetLocalizedString();
		// Scales the prefab's size: a multiplier of 1.5 on a 20-point font gives 30.
		textBlock.fontSize *= fontSizeMultiplier;
		textBlock.gameObject.SetActive(true);
		
		RegisterNewElement(textBlock.gameObject);
		
		return textBlock.gameObject;
	}
	
	/// <returns> The button that was added. </returns>
	public GameObject AddButtonChoice(UnityEngine.Localization.LocalizedString text, System.Action onClick)
	{
		var buttonChoice = Instantiate(buttonChoicePrefab, rightPanel);
		buttonChoice.GetComponentInChildren<TextMeshProUGUI>().text = text.GetLocalizedString();
		// The lambda invokes onClick on each click.
		buttonChoice.GetComponent<Button>().onClick.AddListener(() => onClick());
		buttonChoice.gameObject.SetActive(true);
		
		RegisterNewElement(buttonChoice.gameObject);
		
		return buttonChoice;
	}
	
	public void RefreshLayout()
	{
		LayoutRebuilder.ForceRebuildLayoutImmediate(rightPanel);
	}
	
	private void RegisterNewElement(GameObject element)
	{
		spawnedEventElements.Add(element);
		// Rebuilds at once so the new element is laid out on the frame it is added.
		RefreshLayout();
	}
}
