/*
 * Shows the linked enemy's current AI state as text, refreshed every frame.
 */
using UnityEngine;
using TMPro;

public class EnemyStateText : MonoBehaviour
{
    [SerializeField] private EnemyAI _enemyAI;
    [SerializeField] private TMP_Text _text;

    private void Update()
    {
        _text.text = _enemyAI.CurrentState.ToString();
    }
}
