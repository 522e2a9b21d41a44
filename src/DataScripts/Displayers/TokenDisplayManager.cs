/*
 * Keeps one spawned display per visible, non-armor token and syncs it with the list passed to each
 * refresh. Tokens not seen before spawn a prefab, and known ones are refreshed. Tracked tokens
 * that are gone from the list are hidden and forgotten.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DisplayScripts
{
	public class TokenDisplayManager : MonoBehaviour
	{
		[SerializeField] private GameObject tokenPrefab;
		/// <summary>
		/// Tracks which tokens already have a display, so a refresh can update a token's display
		/// and never spawns a second one for it.
		/// </summary>
		private Dictionary<TokenInstance, TokenGrouperDisplay> spawnedTokens = new Dictionary<TokenInstance, TokenGrouperDisplay>();

		public void RefreshDisplayedTokens(List<TokenInstance> tokens)
		{
			//Enable new tokens
			foreach (var token in tokens)
			{
				if (token.IsInvisible)
				{
					continue;
				}

				if (token.TokenData == ConstantsManager.BattleConfig.armorToken)
				{
					continue;
				}

				if (!spawnedTokens.ContainsKey(token))
				{
					var spawnedTokenGrouperDisplay = SpawnToken(token);
					spawnedTokens.Add(token, spawnedTokenGrouperDisplay);
				}
				else
				{
					spawnedTokens[token].RefreshTokenDisplay();
				}
			}

			//Disable spawned tokens that are no longer in the list
			foreach (var spawnedTokenInstance in spawnedTokens.Keys.ToList())
			{
				if (!tokens.Contains(spawnedTokenInstance))
				{
					spawnedTokens[spawnedTokenInstance].HideTokenDisplay();
					// Removing entries here is allowed because the loop walks a ToList copy of the
					// keys, not the dictionary itself.
					spawnedTokens.Remove(spawnedTokenInstance);
				}
			}
		}

		/// <summary>
		/// Spawns the prefab under this object, binds it to the token and plays its appear
		/// animation before activating it.
		/// </summary>
		private TokenGrouperDisplay SpawnToken(TokenInstance tokenToSpawn)
		{
			var spawnedToken = Instantiate(tokenPrefab, transform);
			var tokenGrouperDisplay = spawnedToken.GetComponent<TokenGrouperDisplay>();
			tokenGrouperDisplay.DisplayTokenInstance(tokenToSpawn);
			tokenGrouperDisplay.AppearTokenDisplay();
			spawnedToken.SetActive(true);
			return tokenGrouperDisplay;
		}
	}
}
