/*
 * Lights up the path section objects of one map region's quests. Awake hides every section, and
 * UpdatePathSections then picks one quest's sections into the shared pathSections field. It
 * activates them at once, or one by one in a coroutine that reports to
 * MapManager.PathAnimationComplete. Progress maps to three sections per unit.
 */
using UnityEngine;
using System.Collections;

public class QuestPathController : MonoBehaviour
{
    public QuestPath[] questPaths;
    public float glowTimeTotal = 1.67f;
    private GameObject[] pathSections;

    private void Awake()
    {
        foreach (var questPath in questPaths)
        {
            var pathSectionsTemp = questPath.pathSections;

            foreach (var pathSection in pathSectionsTemp)
            {
                pathSection.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// Set path section as complete
    /// </summary>
    /// <param name="questID"></param>
    /// <param name="animateGlow"></param>
    public void SetPathSectionComplete(int questID, bool animateGlow = false)
    {
        // Passes the quest's card total plus 3 as progress. With a total of 4 this asks for (4 +
        // 3) * 3 = 21 sections, and the loop stops at the array length.
        UpdatePathSections(SingletonPersistent<GameManager>.Instance.quests[questID].QuestAreaCardTotal + 3, questID, animateGlow);
    }

    public void UpdatePathSections(float progress, int questID, bool animateGlow = false)
    {
        LoadCurrentQuestPathSections(questID);

        if (!animateGlow)
        {
            // Truncates progress times three: a progress of 1.5 lights 4 sections. Sections are
            // only ever turned on here.
            var pathSectionsToLightUp = (int)(progress * 3.0f);          

            for (int i = 0; i < pathSectionsToLightUp; i++)
            {
                if (i < pathSections.Length)
                {
                    pathSections[i].SetActive(true);
                }
            }
        }
        else
        {
            StartCoroutine(AnimatePathSections(progress));
        }
    }

    private void LoadCurrentQuestPathSections(int questID)
    {
        // If no quest path matches, pathSections keeps the array from the previous call. An error
        // is logged only when that array is null or empty.
        for (int i = 0; i < questPaths.Length; i++)
        {
            if (questPaths[i].questID ==  questID)
            {
                this.pathSections = questPaths[i].pathSections;
                break;
            }
        }

        if (this.pathSections == null || this.pathSections.Length <= 0)
        {
            Debug.LogError("Path sections for quest " + questID + " not found");
        }
    }

    IEnumerator AnimatePathSections(float progress)
    {
        // Starts at the count of lit sections and ends three sections past progress times three.
        // With 3 lit and a progress of 1, indices 3 to 5 are animated.
        int startIndex = GetLitSectionsCount();
        int endIndex = (int)(progress * 3.0f) + 3;

        bool allSectionsAlreadyLitUp = true;

        for (int i = startIndex; i < endIndex; ++i)
        {
            if (i < pathSections.Length && pathSections[i].activeSelf==false)
            {
                allSectionsAlreadyLitUp = false;
                break;
            }
        }

        // If nothing in the range is still unlit, completion is reported at once without waiting.
        if (allSectionsAlreadyLitUp)
        {
            Singleton<MapManager>.Instance.PathAnimationComplete();

            yield return null;
        }
        else
        {
            for (int i = startIndex; i < endIndex; i++)
            {
                if (i < pathSections.Length)
                {
                    // Spreads glowTimeTotal evenly over the range: 1.67 seconds over 3 steps is
                    // about 0.56 seconds per section.
                    yield return new WaitForSeconds(glowTimeTotal / (endIndex - startIndex));

                    pathSections[i].SetActive(true);
                }
                // Completion is reported on the last index, even when that index lies past the
                // section array.
                if (i == endIndex - 1)
                {
                    Singleton<MapManager>.Instance.PathAnimationComplete();
                }
            }

            yield return null;
        }
    }

    public int GetLitSectionsCount()
    {
        int pathSectionsActiveCount = 0;
            
        foreach(var pathSection in pathSections)
        {
            // Counts activeInHierarchy, so a section under an inactive parent counts as unlit.
            if(pathSection.activeInHierarchy)
            {
                pathSectionsActiveCount++;
            }
        }

        return pathSectionsActiveCount;
    }

    public Vector3 GetPathSectionPosition(int questID, float progress)
    {
        LoadCurrentQuestPathSections(questID);

        // Clamps the truncated index into the array, so progress past the end returns the last
        // section.
        var pathIndex = Mathf.Clamp( (int)(progress * 3.0f), 0, pathSections.Length - 1);

        var position = pathSections[pathIndex].transform.position;

        return position;
    }
}
