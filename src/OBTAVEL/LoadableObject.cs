using System;
using System.Collections;
using System.Collections.Generic;
using OBTAVEL.SceneManagement;

namespace OBTAVEL
{
    /// <summary>
    /// A load identified by its URL or path, run at once, by the next transition, or by the running one.
    /// </summary>
    public abstract class LoadableObject : ILoadable
    {
        /// <summary>
        /// Loads now running in the background; transitions to a scene they are necessary for wait.
        /// </summary>
        static readonly List<LoadableObject> running = new List<LoadableObject>();

        public string identifier { get; protected set; }
        public bool isDone { get; protected set; }
        /// <summary>
        /// Set once a load was requested, so a second request does not start another.
        /// </summary>
        public bool loadPrepared { get; protected set; }
        /// <summary>
        /// Bytes to download, 0 while unknown.
        /// </summary>
        public long content_length;

        string[] necessary_for;
        int requests;

        protected LoadableObject(string identifier)
        {
            this.identifier = identifier;
        }

        public virtual float progress
        {
            get { return isDone ? 1 : 0; }
        }

        /// <summary>
        /// Marks the load done, which stops a running one at its next step.
        /// </summary>
        public virtual void Dispose()
        {
            isDone = true;
        }

        protected abstract IEnumerator GetInstruction();

        public bool IsValidURL()
        {
            return identifier.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
                   identifier.StartsWith("https://", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Starts on the next frame, so a load asked again from the previous one's OnLoadDone
        /// begins after that one has ended.
        /// </summary>
        public void LoadAsync()
        {
            if (loadPrepared) return;
            loadPrepared = true;
            requests++;
            CoroutineHandler.Start(LoadNextFrame());
        }

        IEnumerator LoadNextFrame()
        {
            yield return null;
            // Disposed meanwhile: nothing to load.
            if (!isDone)
                yield return GetEnumerator();
        }

        /// <summary>
        /// Joins the transition under way, or starts at once when there is none.
        /// </summary>
        public void LoadOnZeroScene()
        {
            if (SceneLoaderBase.IsLoadingLevel())
                Preload();
            else
                LoadAsync();
        }

        /// <summary>
        /// Loads during the next transition, before its scene loads.
        /// </summary>
        public void Preload()
        {
            if (loadPrepared) return;
            loadPrepared = true;
            requests++;
            SceneLoaderBase.AddLoadable(this);
        }

        /// <summary>
        /// Scenes that must wait for this load; an empty list means every scene.
        /// </summary>
        public LoadableObject SetNecessaryFor(string[] scenes)
        {
            necessary_for = scenes;
            return this;
        }

        public static bool IsLoadingNecessaryFor(string scene)
        {
            return running.Exists(load => !load.isDone && load.necessary_for != null &&
                                          (load.necessary_for.Length == 0 || Array.IndexOf(load.necessary_for, scene) >= 0));
        }

        /// <summary>
        /// Runs the load; it is done at the end unless a new load was asked for meanwhile.
        /// </summary>
        public IEnumerator GetEnumerator()
        {
            loadPrepared = true;
            int request = requests;
            running.Add(this);
            yield return GetInstruction();
            running.Remove(this);
            if (request == requests)
                isDone = true;
        }

        /// <summary>
        /// "1.5/4.0 MB" while a download of known size runs, otherwise empty.
        /// </summary>
        public string GetProgressBytesString()
        {
            if (isDone || content_length <= 0) return string.Empty;
            const float mb = 1024 * 1024;
            return string.Format("{0:0.0}/{1:0.0} MB", progress * content_length / mb, content_length / mb);
        }
    }
}
