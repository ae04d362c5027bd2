/*
 * Base view-model for one exercise entry. The constructor finds the exercise in the session record
 * and builds a posture scene configured from the session storage and loaded with the record. It
 * then opens a frame session on that scene and renders the task's draw action into an image. An
 * audio explanation player is created only when the task has a description and the session has a
 * resource. The properties expose the captions, the image, easy mode and skeleton visibility.
 * Dispose releases the frame session, any audio player and the scene.
 */
using System;
using System.Windows.Media;

using Gallabex.PostureAssessment;
using Gallabex.BaseDataTypes;

internal abstract class ExerciseItem2 : ObservableObject, IDisposable
{
    protected readonly AssessmentSession Bundle;
    private readonly IExerciseInfo protocolExerciseTask;
    private readonly PostureFramePlayer captureSession;
    private readonly PostureViewScene open3DVM;
    private readonly ImageSource imageSource;
    private readonly bool easyMode;
    private string extraText;
    private readonly PlaybackViewModel audioExplanation;

    protected ExerciseItem2(AssessmentSession protocolExercise, IExerciseInfo protocolExerciseTask)
    {
        this.protocolExerciseTask = protocolExerciseTask;
        this.Bundle = protocolExercise;

        var exercise = protocolExercise.GetRecord().FindExercise(protocolExerciseTask.GetExerciseId());
        this.easyMode = exercise.GetExerciseMode() == ExerciseMode.Easy;
        this.open3DVM = new PostureViewScene();
        // The scene is configured and loaded before it is passed to CreateFrameSession and
        // ApplyDirectionalOffset.
        this.GetSkeletonView().ApplySettings(protocolExercise.GetStorage());
        this.GetSkeletonView().LoadRecord(protocolExercise.GetRecord());
        this.captureSession = RenderHelpers.CreateFrameSession(this.GetSkeletonView(), exercise, protocolExercise);
        protocolExerciseTask.GetExerciseStyle().ApplyDirectionalOffset(this.GetSkeletonView(), exercise);

        // The lambda captures the session and task, and it calls the task's draw action with the
        // session's data source and the drawing context.
        this.imageSource = RenderHelpers.CreateDrawingImage(dc => protocolExerciseTask.GetDrawAction()(protocolExercise.GetDataSource(), dc));
        // If either condition fails, audioExplanation stays null, which makes
        // IsAudioExplanationAvailable false and is why Dispose uses ?.
        if (!string.IsNullOrEmpty(protocolExerciseTask.GetDescription()))
        {
            if (protocolExercise.GetResource() != null)
            {
                // The description is stored on the session's shared resource as its explanation
                // folder path before the player is built from that resource.
                protocolExercise.GetResource().SetExplanationFolderPath(protocolExerciseTask.GetDescription());
                this.audioExplanation = new PlaybackViewModel(protocolExercise.GetResource());
            }
        }
    }

    protected PostureViewScene GetSkeletonView()
    {
        return this.open3DVM;
    }

    public string Caption
    {
        get { return this.protocolExerciseTask.Caption; }
    }

    public string SubCaption
    {
        get { return this.protocolExerciseTask.SubCaption; }
    }

    public ImageSource ImageSource
    {
        get { return this.imageSource; }
    }

    public bool IsEasyMode
    {
        get { return this.easyMode; }
    }

    /// <summary>
    /// The value is read from and written to the scene directly. This class raises no change
    /// notification for it.
    /// </summary>
    public virtual bool SkeletonVisible
    {
        get { return this.GetSkeletonView().SkeletonVisible; }
        set { this.GetSkeletonView().SkeletonVisible = value; }
    }

    public string ExtraText
    {
        get { return this.extraText; }
        protected set { this.extraText = value; }
    }

    public PlaybackViewModel AudioExplanation
    {
        get { return this.audioExplanation; }
    }

    public bool IsAudioExplanationAvailable
    {
        get { return this.AudioExplanation != null; }
    }

    public void ApplyOverlay(SceneInputState state)
    {
        this.GetSkeletonView().Initialize(state);
    }

    public virtual void Dispose()
    {
        // The frame session is disposed before the scene it was created on.
        if (this.captureSession != null)
        {
            this.captureSession.Dispose();
        }
        this.AudioExplanation?.Dispose();
        this.GetSkeletonView().Dispose();
    }
}
