/*
 * Shows floor-plane estimates from three sources side by side and lets the user edit a
 * four-coefficient plane and write it back to a record. The record floor is read first and cached
 * in recordFloor. It is also the reference that the exercise and session sections measure against,
 * so it must be refreshed before them. Four text controls edit the floorValues array. The copy
 * button fills that array from the exercise estimate, and the apply button writes it to the
 * record's single scan part and then stops the player.
 */
using System;
using System.Linq;
using System.Text;
using Gallabex.PostureAssessment;

internal sealed class PostureSummaryPage: PlayerBinding {
  private readonly ControlHost.ButtonControl applyButton;
  private readonly ControlHost.ButtonControl copyButton;
  /// <summary>
  /// Last plane read from the record, or the default PlaneEquation when there is none; the other
  /// two sections test it with IsUsableFloor before using it as a reference.
  /// </summary>
  private PlaneEquation recordFloor;
  private readonly ControlHost.MultilineTextControl recordText = new ControlHost.MultilineTextControl(StringTable.Resolve(1922824766));
  private readonly ControlHost.MultilineTextControl exerciseText = new ControlHost.MultilineTextControl(StringTable.Resolve(1922824739));
  private readonly ControlHost.MultilineTextControl sessionText = new ControlHost.MultilineTextControl(StringTable.Resolve(1922824710));
  private readonly ControlHost.TextControl[] valueControls = new ControlHost.TextControl[4];
  /// <summary>
  /// Coefficient buffer shared by the four value controls, the copy button and the apply button;
  /// slot i is shown and edited by valueControls[i].
  /// </summary>
  private readonly double[] floorValues = new double[4];
  public PostureSummaryPage(IScanSession a) : base(StringTable.Resolve(1922824812), a) {
    for (int i = 0; i < 4; i++) {
      // A for loop shares one variable across iterations, so each lambda captures its own copy;
      // capturing i would leave every control reading and writing floorValues[4] after the loop
      // and throwing.
      int index = i;
      // The label gets the letters A to D from 65 + index; the getter and setter read and write
      // the matching floorValues slot.
      valueControls[index] = new ControlHost.TextControl(
        string.Format(StringTable.Resolve(1922824800), (char)(65 + index)),
        () => floorValues[index].ToString(),
        text => floorValues[index] = double.Parse(text)) {IsEnabled = false};
      Controls.Add(valueControls[index]);
    }
    applyButton = new ControlHost.ButtonControl(StringTable.Resolve(1922824777), ApplyFloorToRecord) {IsEnabled = false};
    Controls.Add(applyButton);
    copyButton = new ControlHost.ButtonControl(StringTable.Resolve(1922824879), CopyExerciseFloor) {IsEnabled = false};
    Controls.Add(copyButton);
    Controls.Add(recordText);
    Controls.Add(exerciseText);
    Controls.Add(sessionText);
    // Record floor goes first because the exercise and session updates read recordFloor.
    UpdateRecordFloor();
    UpdateExerciseFloor();
    UpdateSessionFloor();
  }
  protected override void OnCompleted() {
    UpdateRecordFloor();
  }
  protected override void OnRefresh() {
    UpdateExerciseFloor();
  }
  protected override void OnUpdate() {
    UpdateSessionFloor();
  }
  private void UpdateRecordFloor() {
    StringBuilder text = new StringBuilder();
    Gallabex.CapturedData.Record record = player.GetRecord();
    // With no record, recordFloor resets to the default, so values from an earlier record don't
    // linger as a reference.
    recordFloor = record == null ? default(PlaneEquation) : FloorExtensions.GetRecordFloor(record);
    if (record != null) {
      text.AppendFormat(StringTable.Resolve(1922824938), recordFloor);
      foreach (ReportState part in record.GetScanParts()) {
        text.AppendFormat(StringTable.Resolve(1922824914), part.GetFilter());
      }
    }
    recordText.Text = text.ToString();
    // Overwrites any edited values with the record's four coefficients and refreshes each control
    // so it shows them; the controls stay disabled without a record.
    for (int i = 0; i < 4; i++) {
      floorValues[i] = recordFloor[i];
      valueControls[i].IsEnabled = record != null;
      valueControls[i].Refresh();
    }
    // Enabled under the same condition ApplyFloorToRecord checks: a record with exactly one scan
    // part.
    applyButton.IsEnabled = record != null && record.GetScanPartCount() == 1;
  }
  private void UpdateExerciseFloor() {
    StringBuilder text = new StringBuilder();
    bool canCopy = false;
    ExerciseRecord exercise = player.GetSettings();
    if (exercise != null) {
      PointSpread floor = FloorExtensions.EstimateFloor(exercise);
      // This is the same test CopyExerciseFloor repeats, so canCopy enables the copy button only
      // when that method would succeed.
      if (floor.IsValid && FloorExtensions.IsUsableFloor(floor.Point)) {
        text.AppendFormat(StringTable.Resolve(1922825528), floor.Point);
        // The Y spread is scaled by 100 and the X spread is converted to degrees before
        // formatting.
        text.AppendFormat(StringTable.Resolve(1922825493), floor.GetStdDevY()*100d, AngleConverter.ToDegrees(floor.GetStdDevX()));
        canCopy = true;
        double distance, angle;
        if (FloorExtensions.IsUsableFloor(recordFloor) && FloorExtensions.TryMeasureExercise(recordFloor, exercise, out distance, out angle)) {
          text.AppendFormat(StringTable.Resolve(1922825563));
          text.AppendFormat(StringTable.Resolve(1922825632), distance*100d, AngleConverter.ToDegrees(angle));
        }
      }
      PointSpread frameFloor = FloorExtensions.EstimateFloorFromFrames(exercise);
      if (frameFloor.IsValid && FloorExtensions.IsUsableFloor(frameFloor.Point)) {
        text.AppendFormat(StringTable.Resolve(1922825605), frameFloor.Point);
        // Counts sets whose second layer is usable; with 10 sets of which 7 are usable, the line
        // gets 7, 3 and 10.
        int validCount = exercise.GetSets().Count(set => FloorExtensions.IsUsableFloor(set.GetSecondLayer()));
        int totalCount = exercise.GetSets().Count;
        text.AppendFormat(StringTable.Resolve(1922825691), validCount, totalCount - validCount, totalCount);
        text.AppendFormat(StringTable.Resolve(1922825493), frameFloor.GetStdDevY()*100d, AngleConverter.ToDegrees(frameFloor.GetStdDevX()));
        double distance, angle;
        if (FloorExtensions.IsUsableFloor(exercise.GetSource().GetFilter()) && FloorExtensions.TryMeasureFromExercise(exercise.GetSource().GetFilter(), frameFloor.Point, exercise, out distance, out angle)) {
          text.AppendFormat(StringTable.Resolve(1922825248));
          text.AppendFormat(StringTable.Resolve(1922825308), distance*100d, AngleConverter.ToDegrees(angle));
        }
      }
    }
    exerciseText.Text = text.ToString();
    copyButton.IsEnabled = canCopy;
  }
  private void UpdateSessionFloor() {
    StringBuilder text = new StringBuilder();
    TrackingSession session = player.GetPrimaryBuffer();
    if (session != null) {
      PlaneEquation firstLayer = session.GetFirstLayer();
      text.AppendFormat(StringTable.Resolve(1922825283), firstLayer);
      double distance, angle;
      if (FloorExtensions.IsUsableFloor(recordFloor) && FloorExtensions.TryGetFrameOffsets(recordFloor, session, out distance, out angle)) {
        text.AppendFormat(StringTable.Resolve(1922825384));
        text.AppendFormat(StringTable.Resolve(1922825632), distance*100d, AngleConverter.ToDegrees(angle));
      }
      // The second layer is shown and compared only when IsValid, while the first layer above is
      // printed whenever a session exists.
      if (session.GetSecondLayer().IsValid) {
        text.AppendFormat(StringTable.Resolve(1922825461), session.GetSecondLayer());
        ExerciseRecord exercise = player.GetSettings();
        if (exercise != null && FloorExtensions.IsUsableFloor(exercise.GetSource().GetFilter()) && FloorExtensions.TryMeasureFromFrame(exercise.GetSource().GetFilter(), session.GetSecondLayer(), session, out distance, out angle)) {
          text.AppendFormat(StringTable.Resolve(1922825434));
          text.AppendFormat(StringTable.Resolve(1922825632), distance*100d, AngleConverter.ToDegrees(angle));
        }
      }
    }
    sessionText.Text = text.ToString();
  }
  private void ApplyFloorToRecord() {
    Gallabex.CapturedData.Record record = player.GetRecord();
    // Repeats the enabling check because the record may have changed since the button was last
    // enabled; if the check fails, the method throws.
    if (record == null || record.GetScanPartCount() != 1) {
      throw new InvalidOperationException();
    }
    // Writes floorValues, including any edits made in the value controls, to the only scan part.
    record.GetFirstScanPart().SetFilter(new PlaneEquation(floorValues));
    player.Stop();
  }
  private void CopyExerciseFloor() {
    ExerciseRecord exercise = player.GetSettings();
    if (exercise != null) {
      // Recomputes the estimate rather than reading displayed text, and only fills the edit
      // buffer, so Apply is still needed to change the record.
      PointSpread floor = FloorExtensions.EstimateFloor(exercise);
      if (floor.IsValid && FloorExtensions.IsUsableFloor(floor.Point)) {
        for (int i = 0; i < 4; i++) {
          floorValues[i] = floor.Point[i];
          valueControls[i].Refresh();
        }
        return;
      }
    }
    throw new InvalidOperationException();
  }
}
