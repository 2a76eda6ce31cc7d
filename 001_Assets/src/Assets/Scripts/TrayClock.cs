using System;
using TMPro;
using UnityEngine;

public class TrayClock : MonoBehaviour {
	float _timeUntilCheck;
	[SerializeField] TextMeshProUGUI _timeText;

	void OnEnable()
	{
		_timeUntilCheck = 0;
	}

	void Update()
	{
		_timeUntilCheck -= Time.unscaledDeltaTime;
		if(_timeUntilCheck <= 0) {
			_timeText.text = DateTime.Now.ToString("HH:mm");
			_timeUntilCheck = 60f - 0.45f;
		}
	}
}
