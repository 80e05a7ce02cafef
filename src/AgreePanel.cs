/*
 * Shows a consent panel that the player can dismiss only after ticking both the terms-of-service
 * and privacy toggles. Opening the panel makes it visible and starts a coroutine that downloads
 * the terms text and then the privacy text, in that order. Each text uses the Korean or English
 * address depending on the stored language preference. If a download fails, the text falls back to
 * a translated string. The panel is shown and hidden through its CanvasGroup.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace EllaLor
{
	public class AgreePanel : MonoBehaviour
	{
		/// <summary>
		/// The Korean address is used only when the stored preference is Korean; every other
		/// language gets the English one.
		/// </summary>
		public static string privacypolicy_eng = "https://policy.example/privacypolicy_eng.txt";
		public static string privacypolicy_kor = "https://policy.example/privacypolicy_kor.txt";
		public static string termsofservice_eng = "https://policy.example/termsofservice_eng.txt";
		public static string termsofservice_kor = "https://policy.example/termsofservice_kor.txt";

		public CanvasGroup canvasGroup;
		public Transform transform_panelbody;

		public Button button_confirm;
		public Toggle toggle_termsofservice;
		public Toggle toggle_privacy;

		public TMPro.TextMeshProUGUI text_termsofservice;
		public TMPro.TextMeshProUGUI text_privacy;

		public LanguageComponent lc_termsofservice;
		public LanguageComponent lc_privacy;

		// Use this for initialization
		void Awake()
		{
			// These values are set before the listeners are attached, so no callback fires here
			// and the confirm button starts disabled, matching the rule in OnToggleChanged.
			toggle_termsofservice.isOn = false;
			toggle_privacy.isOn = false;
			button_confirm.interactable = false;

			// Both toggles ignore the value passed in and re-check both current states.
			toggle_termsofservice.onValueChanged.AddListener((isOn) => 
			{
				OnToggleChanged();
			});
			toggle_privacy.onValueChanged.AddListener((isOn) => 
			{
				OnToggleChanged();
			});

			button_confirm.onClick.AddListener(() =>
			{
				CloseAgreePanel();
			});
		}

		void OnToggleChanged()
		{
			// For example, terms on and privacy off gives false, so confirm stays disabled until
			// both are on.
			button_confirm.interactable = (toggle_termsofservice.isOn && toggle_privacy.isOn);
		}

		public void OpenAgreePanel()
		{
			SetAgreePanelActive(true);
			// The texts are downloaded again on every open.
			StartCoroutine(InitTermsOfServiceAndPrivacyTextFromWWW());
		}

		public void CloseAgreePanel()
		{
			SetAgreePanelActive(false);
		}

		void SetAgreePanelActive(bool value)
		{
			// Only alpha and raycast blocking change, so the GameObject stays active and
			// OpenAgreePanel can still start coroutines on it.
			if(value)
			{
				canvasGroup.alpha = 1;
				canvasGroup.blocksRaycasts = true;
			}
			else
			{
				canvasGroup.alpha = 0;
				canvasGroup.blocksRaycasts = false;
			}
		}

		IEnumerator InitTermsOfServiceAndPrivacyTextFromWWW()
		{
			Debug.Log("InitTermsOfServiceAndPrivacyTextFromWWW()");

			// Each nested yield waits for the previous download to finish, so the privacy request
			// starts only after the terms text is set.
			yield return InitTermsOfServiceTextFromWWW();
			yield return InitPrivacyTextFromWWW();
		}

		IEnumerator InitTermsOfServiceTextFromWWW()
		{
			string termsOfServiceUrl = (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean)?termsofservice_kor:termsofservice_eng;
			WWW www = new WWW(termsOfServiceUrl);		
			yield return www;

			// Success means an empty or null error; anything else uses the translation key
			// instead.
			if(string.IsNullOrEmpty(www.error))
			{
				text_termsofservice.text = www.text;
			}
			else
			{
				Debug.Log("can not download terms of policy");
				text_termsofservice.text = LanguageManager.Instance.GetTranslate("ui_termsofservice_content");
			}
			// The font is refreshed in both branches so the new text gets the font settings.
			lc_termsofservice.UpdateFontSize();
			lc_termsofservice.UpdateFontType();
		}

		IEnumerator InitPrivacyTextFromWWW()
		{
			string privacyPolicyUrl = (LanguageManager.Instance.GetLanguageTypeFromPref() == LanguageType.korean)?privacypolicy_kor:privacypolicy_eng;
			WWW www = new WWW(privacyPolicyUrl);		
			yield return www;

			if(string.IsNullOrEmpty(www.error))
			{
				text_privacy.text = www.text;
			}
			else
			{
				Debug.Log("can not download terms of privacy policy");
				text_privacy.text = LanguageManager.Instance.GetTranslate("ui_privacy_content");
			}
			lc_privacy.UpdateFontSize();
			lc_privacy.UpdateFontType();
		}
	}
}
