/*
 * Draws contact point markers and the closest-distance line with its label in the facility view.
 * Markers are copies of a template, kept in a pool that only grows. Each call shows as many
 * markers as there are points and hides the rest.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UserInterface.Generic;
using Data.User;

namespace UserInterface.Facility
{
    public class ContactPointController : MonoBehaviour
    {
        [SerializeField] private GameObject m_ContactPointPrefab;
        [SerializeField] private LineRendererUI m_ClosestLine;
        [SerializeField] private Text m_txtClosestDistance;
        [SerializeField] private float m_ClosestLineThickness = 3f;

        private List<GameObject> m_ContactPoints = new List<GameObject>();

        private void Awake()
        {
            // A marker template placed in the scene stays hidden; its copies are the markers
            if (m_ContactPointPrefab.transform.parent == transform)
                m_ContactPointPrefab.SetActive(false);

            // Starts with no markers and no line shown.
            HideContactPoints();
        }

        public void SetContactPoints(Vector2[] points)
        {
            // With 5 markers and 3 points, no markers are made and the last two are hidden; with 2
            // markers and 4 points, two more are made first.
            while (m_ContactPoints.Count < points.Length)
            {
                m_ContactPoints.Add(Instantiate(m_ContactPointPrefab, transform));
            }

            for (int i = 0; i < m_ContactPoints.Count; i++)
            {
                bool isUsed = i < points.Length;
                m_ContactPoints[i].SetActive(isUsed);
                if (isUsed)
                    m_ContactPoints[i].transform.position = points[i];
            }
        }

        public void SetClosestPoints(Vector2[] points, string distanceLabel)
        {
            // Fewer than two points hides both the line and the distance label.
            if (points.Length < 2)
            {
                m_ClosestLine.gameObject.SetActive(false);
                m_txtClosestDistance.gameObject.SetActive(false);
                return;
            }

            m_ClosestLine.Initialize(points, m_ClosestLineThickness);
            m_ClosestLine.gameObject.SetActive(true);

            m_txtClosestDistance.text = distanceLabel + " " + UserProfile.currentUser.userPrefs.GetPreferredUnitSymbol();
            // The label sits halfway between the first two points, with the user's preferred unit
            // symbol after the distance text.
            m_txtClosestDistance.transform.position = (points[0] + points[1]) / 2f;
            m_txtClosestDistance.gameObject.SetActive(true);
        }

        public void HideContactPoints()
        {
            SetContactPoints(new Vector2[0]);
            SetClosestPoints(new Vector2[0], "");
        }
    }
}
