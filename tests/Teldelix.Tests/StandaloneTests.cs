/*
 * Checks single Player components one at a time, mostly inside a TestWorld that provides a fresh
 * data folder, a local web API server and a reset engine. The tests drive components either by
 * calling their handlers directly or through text commands sent with TestWorld.Run. Behaviour that
 * depends on time is moved forward with Engine.Step, Engine.Run and WaitUntil, so each assertion
 * runs after the frames it needs. CaptureLogs and Child are shared helpers: CaptureLogs collects
 * the log messages raised during an action, and Child finds a named descendant even when it is
 * inactive. The PNG edge test and the notes JSON test run without a world.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using Systems.Collision;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UserInterface;
using UserInterface.Dialogs;
using UserInterface.Events;
using UserInterface.Facility;
using UserInterface.Tab;
using UserInterface.Utility;
using Utility;
using Xunit;

namespace Teldelix.Tests
{
    public class StandaloneTests
    {
        /// <summary>
        /// Hooks Application.logMessageReceived only while the action runs and returns each message
        /// as "Type: condition", which is the "Warning: ..." form the cron test matches. Unhooking
        /// in finally means a throwing action still removes the handler, so messages from later
        /// tests don't land in this list.
        /// </summary>
        private static List<string> CaptureLogs(Action action)
        {
            List<string> logs = new List<string>();
            Application.LogCallback onLog = (condition, stackTrace, type) => logs.Add(type + ": " + condition);
            Application.logMessageReceived += onLog;
            try
            {
                action();
            }
            finally
            {
                Application.logMessageReceived -= onLog;
            }
            return logs;
        }

        /// <summary>
        /// The true argument makes the search include inactive descendants, which matters for
        /// buttons the alias test hides and shows. First throws InvalidOperationException when no
        /// descendant has the name, so a renamed object fails the test at this lookup.
        /// </summary>
        private static T Child<T>(Component parent, string name) where T : Component
        {
            return parent.GetComponentsInChildren<T>(true).First(child => child.name == name);
        }

        [Fact]
        public void EdgesOfAPngInBothModes()
        {
            // 32x32: an opaque "C" (x 2..29, y 2..29, open to the right at y 10..21) and a faint row (alpha 20/255) at y 0
            Texture2D image = new Texture2D(2, 2);
            // LoadImage replaces the 2x2 placeholder size with the decoded image and returns false
            // if the bytes don't decode, so a missing or broken data file fails the test here.
            Assert.True(image.LoadImage(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "shape.png"))));
            // The expected points below are in this 16x16 output space, not in image pixels; none
            // of them exceeds 16.
            Vector2 size = new Vector2(16, 16);

            // No expected point in either mode reaches 0 on either axis, so the faint row is not
            // traced as part of the shape. The order of the points is asserted exactly, so both
            // the set of points and the sequence matter.
            Assert.Equal(new[] { new Vector2(1, 1.5f), new Vector2(1, 9.5f), new Vector2(12.5f, 14.5f), new Vector2(5.5f, 9), new Vector2(13, 4.5f) },
                CollisionGenerator.GetEdges(image, size, EdgeDetection.EdgeFollowing));
            Assert.Equal(new[] { new Vector2(1, 14.5f), new Vector2(9, 14.5f), new Vector2(14.5f, 1), new Vector2(1, 1) },
                CollisionGenerator.GetEdges(image, size, EdgeDetection.VerticalCast));
            // A value outside the two defined modes throws rather than falling back to a default
            // mode.
            Assert.Throws<ArgumentOutOfRangeException>(() => CollisionGenerator.GetEdges(image, size, (EdgeDetection)2));

            // A one-pixel spur is a dead end: the outline steps back from it and goes on round the square
            Assert.True(image.LoadImage(File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "Data", "spur.png"))));
            // This call leaves out the mode, so it tests the default. Every point must lie left of
            // x 45, and the point itself is the failure message, which shows any stray vertex.
            Assert.All(CollisionGenerator.GetEdges(image, new Vector2(64, 64)), point => Assert.True(point.x < 45, point.ToString()));
        }

        [Fact]
        public void CronJobsRunWhenTheirTimeComesThenSetTheNextTime()
        {
            using (TestWorld world = new TestWorld())
            {
                DateTime offset = DateTime.Now.AddSeconds(2);
                // The expected next times are built from the start time truncated to whole
                // seconds. For example, a start of 12:00:05.730 gives 12:00:05, so the Minute
                // job's next time should be 12:01:05.
                DateTime first = new DateTime(offset.Year, offset.Month, offset.Day, offset.Hour, offset.Minute, offset.Second);
                int[] runs = new int[6];
                // Casting 0..5 to CronJob.Interval creates one job for each kind. Each lambda
                // captures its own i, so each job increments only its own counter.
                CronJob[] jobs = Enumerable.Range(0, 6).Select(i => CronJob.Create((CronJob.Interval)i, offset, () => runs[i]++)).ToArray();
                int pastRuns = 0;
                // A Once job set one minute in the past logs exactly this one warning and, as
                // checked after the wait, never runs.
                Assert.Equal(new[] { "Warning: Interval.Once call time already expired." },
                    CaptureLogs(() => CronJob.Create(CronJob.Interval.Once, DateTime.Now.AddMinutes(-1), () => pastRuns++)));

                // Waits up to 5 seconds for every job to fire. The extra 0.2 s from Engine.Run
                // would then show any second call as a count of 2.
                world.WaitUntil(() => runs.All(count => count > 0), 5f);
                Engine.Run(0.2f);
                Assert.Equal(new[] { 1, 1, 1, 1, 1, 1 }, runs);
                Assert.Equal(0, pastRuns);
                // m_NextCallTime is private, so it is read through reflection. If the field is
                // renamed, next becomes null and the GetValue call below fails.
                FieldInfo next = typeof(CronJob).GetField("m_NextCallTime", BindingFlags.Instance | BindingFlags.NonPublic);
                // Job 0 is left out of this check. Jobs 1 to 5 are expected to move forward by a
                // minute, an hour, a day, seven days and a month, in that order.
                Assert.Equal(new[] { first.AddMinutes(1), first.AddHours(1), first.AddDays(1), first.AddDays(7), first.AddMonths(1) },
                    jobs.Skip(1).Select(job => (DateTime)next.GetValue(job)));

                jobs[1].Release();
                Engine.Step();
                // The == operator is used instead of Assert.Null so that a Unity object destroyed
                // by Release after one step reports as null, even though the array still holds the
                // reference.
                Assert.True(jobs[1] == null);
                // A null callback is rejected when the job is created.
                Assert.Throws<ArgumentNullException>(() => CronJob.Create(CronJob.Interval.Day, offset, null));
            }
        }

        [Fact]
        public void AliasItemEditsSavesCancelsAndRemoves()
        {
            using (TestWorld world = new TestWorld())
            {
                // The setup action runs as part of creation. It adds an Image that the test treats
                // as the typing indicator, and it wires onValueChanged to OnValueChanged_Alias, so
                // the text changes below update the buttons' interactable states.
                ListBoxItem_Alias item = Engine.Create<ListBoxItem_Alias>("AliasItem", null, created =>
                {
                    InputField field = created.GetComponentInChildren<InputField>();
                    field.gameObject.AddComponent<Image>();
                    Engine.AddPersistentListener(field.onValueChanged, created, "OnValueChanged_Alias");
                });
                InputField input = item.GetComponentInChildren<InputField>();
                Image typing = input.GetComponent<Image>();
                Button edit = Child<Button>(item, "m_BtnEdit"), cancel = Child<Button>(item, "m_BtnCancel");
                Button save = Child<Button>(item, "m_BtnSave"), remove = Child<Button>(item, "m_BtnRemove");
                bool accept = false;
                ListBoxItem_Alias removed = null;
                // onSave returns the accept flag, so setting accept decides whether a save goes
                // through. onRemove records the item it is given and returns true.
                ListBoxItem_Alias.OnAliasCallback onSave = alias => accept, onRemove = alias => (removed = alias) != null;

                // Id 0 with an empty name is treated as a new entry: typing is enabled at once,
                // edit, save and remove are disabled, and cancel is hidden.
                item.Initialize(0, "", onSave, onRemove);
                Assert.True(typing.enabled);
                Assert.False(edit.interactable || save.interactable || remove.interactable || cancel.gameObject.activeSelf);

                // A non-zero id with a name is an existing alias. It starts read-only with edit
                // and remove available, and OnClick_Edit then swaps edit for save and cancel.
                item.Initialize(5, "Ops", onSave, onRemove);
                Assert.False(typing.enabled);
                Assert.True(edit.interactable && remove.interactable);
                item.OnClick_Edit();
                Assert.True(typing.enabled && save.interactable && cancel.gameObject.activeSelf);
                Assert.False(edit.gameObject.activeSelf);

                // Clearing the text disables save. OnClick_Save called directly still runs, shows
                // an InfoDialog with the length message and leaves the name unchanged.
                input.text = "";
                Assert.False(save.interactable);
                item.OnClick_Save();
                Assert.Contains(TestWorld.Find<InfoDialog>().GetComponentsInChildren<Text>(), text => text.text == "Alias must contain at least 1 character.");
                Assert.Equal("Ops", item.aliasName);

                input.text = "Ramp";
                Assert.True(save.interactable);
                // When onSave returns false the save is refused: the name stays Ops and the field
                // text is reset to it. That is why Ramp is typed again before the accepted save.
                item.OnClick_Save();
                Assert.Equal("Ops", item.aliasName);
                Assert.Equal("Ops", input.text);
                accept = true;
                input.text = "Ramp";
                item.OnClick_Save();
                Assert.Equal("Ramp", item.aliasName);
                Assert.False(typing.enabled || save.interactable || cancel.gameObject.activeSelf);

                item.OnClick_Edit();
                input.text = "Gate";
                // Cancel discards the typed Gate, puts the last saved name back and shows the edit
                // button again.
                item.OnClick_Cancel();
                Assert.Equal("Ramp", input.text);
                Assert.True(edit.gameObject.activeSelf);
                item.OnClick_Remove();
                Assert.Same(item, removed);
            }
        }

        [Fact]
        public void TabNavigationMovesThroughTheLoginFormSkippingAndWrapping()
        {
            using (TestWorld world = new TestWorld())
            {
                world.Start();
                // press sends one key command, steps a frame and returns the name of the selected
                // object. Select is lazy, so the keys are only pressed, in order, when
                // Assert.Equal enumerates the sequence.
                Func<string, string> press = key =>
                {
                    world.Run("key " + key);
                    return EventSystem.current.currentSelectedGameObject.name;
                };
                // Tab moves down the form and wraps from Login back to UserName. Shift+Tab from
                // UserName goes back to Login.
                Assert.Equal(new[] { "UserName", "Password", "RememberUserName", "Login", "UserName", "Login" },
                    new[] { "Tab", "Tab", "Tab", "Tab", "Tab", "LeftShift+Tab" }.Select(press));

                GameObject.Find("Password").GetComponent<InputField>().interactable = false;
                GameObject.Find("RememberUserName").SetActive(false);
                // Starting from Login, a field that is not interactable and an inactive object are
                // both skipped in both directions, so only UserName and Login remain in the cycle.
                Assert.Equal(new[] { "UserName", "Login", "UserName" }, new[] { "Tab", "Tab", "LeftShift+Tab" }.Select(press));

                // A TabNavigation with an empty list throws when it starts. CaptureLogs records
                // the exception under the log type "Exception", which gives the doubled prefix.
                Assert.Contains("Exception: Exception: TabNavigation list is empty!", CaptureLogs(() => Engine.Create<TabNavigation>("EmptyNavigation")));
            }
        }

        [Fact]
        public void StatusPickerReportsTextAndColourThenCloses()
        {
            using (TestWorld world = new TestWorld())
            {
                List<(string, Color)> reports = new List<(string, Color)>();
                // The starting colour is passed to the picker, and after one step the callback has
                // already reported the starting name and colour.
                StatusPickerDialog dialog = StatusPickerDialog.Create("Hangar", Color.red, (status, colour) => reports.Add((status, colour)));
                FlexibleColorPicker picker = dialog.GetComponentInChildren<FlexibleColorPicker>();
                Assert.Equal(Color.red, picker.startingColor);
                Engine.Step();
                Assert.Equal(("Hangar", Color.red), reports.Last());

                // A colour change is reported on the next step.
                picker.color = Color.blue;
                Engine.Step();
                Assert.Equal(("Hangar", Color.blue), reports.Last());
                dialog.GetComponentInChildren<InputField>().text = "Ramp";
                // A text change is reported immediately, without a step.
                Assert.Equal(("Ramp", Color.blue), reports.Last());

                world.Run("click btnClose");
                // The close button destroys the dialog, so the == operator reports it as null.
                Assert.True(dialog == null);
            }
        }

        [Fact]
        public void LayoutHelpersScaleFitAndDrag()
        {
            using (TestWorld world = new TestWorld())
            {
                // A 16:9 screen against a 4:3 reference: 300 wide becomes 400
                RectTransform scaled = null;
                Engine.Create<CanvasScaler>("Canvas", null, canvas =>
                {
                    canvas.referenceResolution = new Vector2(1600, 1200);
                    scaled = (RectTransform)Engine.AddChild<AspectScaler>(canvas.gameObject, "Scaled").transform;
                    scaled.sizeDelta = new Vector2(300, 50);
                });

                // Expected size 130x80: if each active child spans from its anchored position to
                // that position plus 20, the two children cover 120 by 60. Adding one padding of
                // 10 and 20 gives 130 by 80, and the inactive child at 500,500 does not count.
                SizeFitter fitter = Engine.Create<SizeFitter>("Fitter", null, created =>
                {
                    Engine.Set(created, "m_AutoSizeWidth", true);
                    Engine.Set(created, "m_AutoSizeHeight", true);
                    Engine.Set(created, "m_Padding", new Vector2(10, 20));
                    foreach ((Vector2 position, bool active) in new[] { (new Vector2(0, 0), true), (new Vector2(100, 40), true), (new Vector2(500, 500), false) })
                    {
                        RectTransform child = (RectTransform)Engine.AddChild<Image>(created.gameObject, "Child").transform;
                        child.sizeDelta = new Vector2(20, 20);
                        child.anchoredPosition = position;
                        child.gameObject.SetActive(active);
                    }
                });
                Engine.Step();
                // The width is compared to three decimal places, which allows for float rounding
                // in the scale.
                Assert.Equal(400f, scaled.rect.width, 3);
                Assert.Equal(new Vector2(130, 80), ((RectTransform)fitter.transform).sizeDelta);

                Draggable window = Engine.Create<Draggable>("Window");
                // The drag command moves the window by its offset, from the origin to 30,-20.
                world.Run("drag Window 30 -20");
                Assert.Equal(new Vector3(30, -20, 0), window.transform.position);
                // A right-button drag is ignored, so the position stays the same.
                window.OnDrag(new PointerEventData(null) { button = PointerEventData.InputButton.Right, position = new Vector2(50, 50) });
                Assert.Equal(new Vector3(30, -20, 0), window.transform.position);
            }
        }

        [Fact]
        public void ButtonHoldInvokesAfterASecondUnlessMovedOrReleased()
        {
            using (TestWorld world = new TestWorld())
            {
                int[] holds = new int[3];
                ButtonHoldEvent[] buttons = Enumerable.Range(0, 3).Select(i => Engine.Create<ButtonHoldEvent>("Hold" + i, null, created =>
                {
                    UnityEvent onHold = new UnityEvent();
                    onHold.AddListener(() => holds[i]++);
                    Engine.Set(created, "m_OnHold", onHold);
                })).ToArray();
                PointerEventData pointer = new PointerEventData(null);

                // Pointer ends 11 px from 0's press, 9 px from 1's; 2 is let go
                Input.SetMousePosition(Vector3.zero);
                // All three presses share one default PointerEventData, so only the mouse position
                // set through Input tells them apart. Button 0 is pressed at the origin, and
                // buttons 1 and 2 at x 20.
                buttons[0].OnPointerDown(pointer);
                Input.SetMousePosition(new Vector3(20, 0, 0));
                // The timer starts just before button 1 is pressed, so its elapsed time bounds
                // button 1's hold delay from below.
                Stopwatch watch = Stopwatch.StartNew();
                buttons[1].OnPointerDown(pointer);
                buttons[2].OnPointerDown(pointer);
                buttons[2].OnPointerUp(pointer);
                Input.SetMousePosition(new Vector3(11, 0, 0));

                world.WaitUntil(() => holds[1] > 0, 5f);
                // The hold fires no sooner than about one second; 0.9 allows some slack in timing.
                Assert.True(watch.Elapsed.TotalSeconds > 0.9);
                Engine.Run(0.2f);
                // Button 0 has moved 11 px and button 1 only 9, so the movement limit lies between
                // those two values. The released button 2 never fires, and button 1 fires only
                // once even after the extra 0.2 s.
                Assert.Equal(new[] { 0, 1, 0 }, holds);
            }
        }

        [Fact]
        public void WaitingDialogSpinsAndCancelCloses()
        {
            using (TestWorld world = new TestWorld())
            {
                bool cancelled = false;
                WaitingDialog dialog = WaitingDialog.Create(() => cancelled = true);
                Transform indicator = Child<RectTransform>(dialog, "WaitingIndicator");
                // The angle is read before any frame runs, so a change after 0.1 s shows that the
                // indicator is rotating.
                float angle = indicator.localEulerAngles.z;
                Engine.Run(0.1f);
                Assert.NotEqual(angle, indicator.localEulerAngles.z);

                // The cancel button runs the callback and then destroys the dialog.
                world.Run("click btnCancel");
                Assert.True(cancelled);
                Assert.True(dialog == null);
            }
        }

        [Fact]
        public void FacilityNotesSaveAsRequestJson()
        {
            // The fields are serialized as facilityID and noteContents, with no space after the
            // colon.
            string json = new FacilityNotes(7, "Door sticks").SaveNotes();
            Assert.Contains("\"facilityID\":7", json);
            Assert.Contains("\"noteContents\":\"Door sticks\"", json);
        }
    }
}
