/*
 * Plays a configured audio file when the pointer enters a menu element, and fades or stops it when
 * the pointer leaves. Configure resolves the file from either the title or the join-page settings.
 * When the path or the file's write time has changed, it starts the Load coroutine. Load fetches
 * the file through UnityWebRequest, decodes it into a pending clip, and then swaps that in as the
 * cached clip on an AudioSource that is added when first needed. The pointer handlers set the
 * inside flag, which PlayCached, the fade in Update and a finished load all read. Loading is
 * deferred while the object is inactive and OnEnable resumes it.
 */
using BepInEx.Configuration;
using HarmonyLib;
using System;
using System.Collections;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.Networking;

namespace AlbeRel.ScrubbedTitleScreen
{
    internal sealed class TitleHoverSound : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        /// <summary>
        /// Reflected handle to AudioMan's private GUI mixer group field. If the field is not found
        /// this is null, and UpdateMixer then routes the source to no group.
        /// </summary>
        private static readonly FieldInfo GuiMixer =
            AccessTools.Field(typeof(AudioMan), "m_guiMixer");

        /// <summary>
        /// _clip is the decoded clip in use. _pendingClip holds a newly decoded clip until Load
        /// swaps it in or ClearPending destroys it.
        /// </summary>
        private AudioClip _clip;
        private AudioClip _pendingClip;
        private AudioSource _source;
        private UnityWebRequest _request;
        private Coroutine _loading;
        /// <summary>
        /// _path and _written record the resolved file and its UTC write time from the last
        /// Configure, so an unchanged file is not loaded again.
        /// </summary>
        private string _path;
        private DateTime _written;
        /// <summary>
        /// _inside tracks whether the pointer is over this element. _warned keeps load warnings to
        /// one until the path changes. _deferred marks a load that must still start once the object
        /// is active.
        /// </summary>
        private bool _inside;
        private bool _warned;
        private bool _deferred;

        // When true this instance belongs to the join page and resolves its own
        // settings (JoinHoverSound*) instead of the title-page ones; joinPage overrides it.
        private bool _joinPage;

        /// <summary>
        /// Falls back to 0.2 seconds while the fade setting is unbound.
        /// </summary>
        private float FadeDuration
        {
            get
            {
                ConfigEntry<float> fade = _joinPage
                    ? PresentationSettings.JoinHoverSoundFade
                    : PresentationSettings.HoverSoundFade;
                return fade == null ? 0.2f : fade.Value;
            }
        }

        /// <summary>
        /// Fade state: the seconds left, the volume when the fade began, and the total length.
        /// Update reads all three to ease the volume down.
        /// </summary>
        private float _fadeRemaining;
        private float _fadeStartVolume;
        private float _fadeDuration;
        /// <summary>
        /// The volume of the last Play. CancelFade restores it when a fade is interrupted.
        /// </summary>
        private float _playbackVolume = 1f;

        /// <summary>
        /// True when a usable file exists or a clip is already cached.
        /// </summary>
        internal bool HasFile { get; private set; }
        private string FileName =>
            (_joinPage ? PresentationSettings.JoinHoverSoundFile : PresentationSettings.HoverSoundFile).Value;

        private float Volume =>
            (_joinPage ? PresentationSettings.JoinHoverSoundVolume : PresentationSettings.HoverSoundVolume).Value;

        private float StartTime =>
            (_joinPage ? PresentationSettings.JoinHoverSoundStart : PresentationSettings.HoverSoundStart).Value;

        private bool StopOnExit =>
            (_joinPage ? PresentationSettings.JoinHoverSoundStopOnExit : PresentationSettings.HoverSoundStopOnExit).Value;

        /// <summary>
        /// Playback needs the object to be active and its own menu to be showing: the server page
        /// for the join sound, the title menu otherwise.
        /// </summary>
        private bool Visible => gameObject.activeInHierarchy &&
            (_joinPage ? ServerPage.Active : MenuInputs.TitleVisible(FejdStartup.instance));

        /// <summary>
        /// Re-resolves the file but only reloads when forced, when the path or write time has
        /// changed, or when a load is deferred. A joinPage value switches which settings group is
        /// read from then on.
        /// </summary>
        internal void Configure(bool forceReload = false, bool? joinPage = null)
        {
            if (joinPage.HasValue)
            {
                _joinPage = joinPage.Value;
            }

            // Nothing is done until the settings are bound. The join variant also needs its own
            // entries.
            if (PresentationSettings.HoverSoundFile == null
                || (_joinPage && PresentationSettings.JoinHoverSoundFile == null))
            {
                return;
            }

            try
            {
                // A kept sound belongs to no hover, so retargeting must not fade it.
                if (!StopOnExit)
                {
                    CancelFade();
                }

                string resolved = HoverAudioFormat.Resolve(FileName);
                bool exists = resolved.Length > 0 && File.Exists(resolved);
                DateTime written = exists ? File.GetLastWriteTimeUtc(resolved) : default(DateTime);
                bool typeResolved = HoverAudioFormat.TryGetType(resolved, out AudioType type);
                // A cached clip stays playable even if the file later disappears.
                HasFile = (exists && typeResolved) || _clip;
                // Same path, same write time and nothing deferred means the cached clip is still
                // current.
                if (!forceReload && resolved == _path && written == _written && !_deferred)
                {
                    return;
                }

                // Any load in flight belongs to the old state, so it is stopped before switching.
                CancelLoad();
                // A forced reload of the same file does not warn about it again.
                if (resolved != _path) _warned = false;
                _path = resolved;
                _written = written;

                // An empty resolved path drops the cached clip and the source's clip, so nothing
                // plays.
                if (resolved.Length == 0)
                {
                    Clear();
                    HasFile = false;
                    return;
                }

                // A missing file keeps any old clip playable. Its write time is recorded as the
                // default value, so once the file appears its real write time differs and triggers
                // a reload.
                if (!exists)
                {
                    _deferred = false;
                    return;
                }

                // An unrecognized format warns once and keeps any cached clip.
                if (!typeResolved)
                {
                    HasFile = _clip;
                    Warn();
                    return;
                }

                // Native/Mono decoding can be costly during title construction. Defer
                // explicitly while inactive.
                _deferred = !gameObject.activeInHierarchy;
                if (_deferred)
                {
                    return;
                }

                // If no coroutine handle comes back and there is no clip to fall back on, the load
                // is marked deferred so that OnEnable tries again.
                _loading = StartCoroutine(Load(resolved, type));
                if (_loading == null && !_clip)
                {
                    _deferred = true;
                }
            }
            catch
            {
                HasFile = _clip;
                CancelLoad();
                _deferred = false;
                Warn();
            }
        }

        /// <summary>
        /// Requests the file and waits for the download. It then polls each frame until the clip's
        /// audio data has finished loading, and only then swaps it in. streamAudio and compressed
        /// are off, so the whole clip is decoded into memory.
        /// </summary>
        private IEnumerator Load(string path, AudioType type)
        {
            UnityWebRequestAsyncOperation operation = null;
            try
            {
                _request = UnityWebRequestMultimedia.GetAudioClip(new Uri(path).AbsoluteUri, type);
                DownloadHandlerAudioClip handler = (DownloadHandlerAudioClip)_request.downloadHandler;
                handler.streamAudio = false;
                handler.compressed = false;
                operation = _request.SendWebRequest();
            }
            catch
            {
                DisposeRequest();
                Warn();
            }

            if (operation == null)
            {
                yield break;
            }

            yield return operation;
            // CancelLoad disposes and nulls the request, so a null here means the load was
            // abandoned while waiting.
            if (_request == null)
            {
                yield break;
            }

            try
            {
                if (_request.result == UnityWebRequest.Result.Success)
                {
                    _pendingClip = DownloadHandlerAudioClip.GetContent(_request);
                    if (_pendingClip)
                    {
                        // LoadAudioData can finish later; the loop below waits until the clip
                        // leaves the Loading state.
                        _pendingClip.LoadAudioData();
                    }
                }
                else
                {
                    Warn();
                }
            }
            catch
            {
                Warn();
            }

            while (_pendingClip && _pendingClip.loadState == AudioDataLoadState.Loading)
            {
                yield return null;
            }

            try
            {
                if (_pendingClip && _pendingClip.loadState == AudioDataLoadState.Loaded)
                {
                    // The AudioSource is added on the first successful load: non-spatial, not
                    // looping and not playing on awake.
                    if (!_source)
                    {
                        _source = gameObject.AddComponent<AudioSource>();
                        _source.playOnAwake = false;
                        _source.loop = false;
                        _source.spatialBlend = 0f;
                    }

                    // The old clip is stopped before it is destroyed, because the source still
                    // references it.
                    StopPlayback();
                    UpdateMixer();
                    _source.clip = _pendingClip;
                    if (_clip)
                    {
                        Destroy(_clip);
                    }

                    _clip = _pendingClip;
                    _pendingClip = null;
                    // If the pointer already rests on a visible element, the new clip plays at
                    // once.
                    if (_inside && Visible)
                    {
                        PlayCached();
                    }
                }
                else
                {
                    Warn();
                }
            }
            catch
            {
                Warn();
            }
            // After a successful swap ClearPending finds nothing; after a failed load it destroys
            // the unusable clip.
            ClearPending();
            DisposeRequest();
            _loading = null;
        }

        /// <summary>
        /// Repeated enter events while already inside are ignored, so the sound does not restart.
        /// </summary>
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_inside)
            {
                return;
            }

            try
            {
                // Menus with their own visibility rules (the join page) supply
                // Visible themselves; the title menu's rules apply otherwise.
                if (!Visible)
                {
                    return;
                }

                _inside = true;
                CancelFade();
                PlayCached();
            }
            catch (Exception error)
            {
                PlaybackFailed(error);
            }
        }

        /// <summary>
        /// Restarts the clip from the configured start offset. The SFX volume is multiplied in only
        /// when no GUI mixer group is set; for example a setting of 0.5 with SFX volume 0.8 gives
        /// 0.4.
        /// </summary>
        private void PlayCached()
        {
            if (!_clip || !_source || Volume <= 0f)
            {
                return;
            }

            try
            {
                UpdateMixer();
                float guiVolume = _source.outputAudioMixerGroup
                    ? 1f
                    : AudioMan.GetSFXVolume();
                _playbackVolume = Volume * guiVolume;
                _source.Stop();
                _source.volume = _playbackVolume;
                _source.timeSamples = StartSample(StartTime, _clip.frequency, _clip.samples);
                _source.Play();
            }
            catch (Exception error)
            {
                PlaybackFailed(error);
            }
        }

        /// <summary>
        /// Points the source at AudioMan's GUI mixer group when both exist, and at no group
        /// otherwise. _source must already be set.
        /// </summary>
        private void UpdateMixer()
        {
            AudioMixerGroup group = AudioMan.instance
                ? GuiMixer?.GetValue(AudioMan.instance) as AudioMixerGroup
                : null;
            if (_source.outputAudioMixerGroup != group)
            {
                _source.outputAudioMixerGroup = group;
            }
        }

        /// <summary>
        /// Clears the inside flag so the next enter tries again. It shares _warned with the load
        /// warnings, so only the first of either is reported.
        /// </summary>
        private void PlaybackFailed(Exception error)
        {
            _inside = false;
            StopPlayback();
            if (!_warned)
            {
                _warned = true;
                Plugin.Warn("Hover sound could not play: " + error.Message);
            }
        }

        /// <summary>
        /// Converts a start time in seconds to a sample index. NaN, zero, negative and out-of-range
        /// inputs give 0. For example 1.5 s at 44100 Hz is sample 66150, but in a clip of 44100
        /// samples the result is 0.
        /// </summary>
        internal static int StartSample(float seconds, int frequency, int samples)
        {
            if (!(seconds > 0f) || frequency <= 0 || samples <= 0)
            {
                return 0;
            }
            double sample = seconds * frequency;
            return sample < samples ? (int)sample : 0;
        }

        /// <summary>
        /// A fade starts only when StopOnExit is set and something is playing. A fade length of
        /// zero or less stops playback at once.
        /// </summary>
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!_inside)
            {
                return;
            }

            _inside = false;
            if (!StopOnExit || !_source || !_source.isPlaying)
            {
                return;
            }
            _fadeStartVolume = _source.volume;
            _fadeRemaining = _fadeDuration = FadeDuration;
            if (_fadeRemaining <= 0f)
            {
                StopPlayback();
            }
        }

        /// <summary>
        /// Runs the fade on unscaled time, so it proceeds while game time is paused. Volume follows
        /// a smoothstep of the remaining fraction t; for example t = 0.5 gives half the start
        /// volume, and t = 0.25 gives 0.15625 of it.
        /// </summary>
        private void Update()
        {
            if (_fadeRemaining <= 0f)
            {
                return;
            }
            // Re-entering, turning StopOnExit off, or the clip ending cancels the fade and
            // restores the playback volume.
            if (_inside || !StopOnExit || !_source || !_source.isPlaying)
            {
                CancelFade();
                return;
            }

            _fadeRemaining = Mathf.Max(0f, _fadeRemaining - Time.unscaledDeltaTime);
            float t = _fadeRemaining / _fadeDuration;
            _source.volume = _fadeStartVolume * (t * t * (3f - 2f * t));
            if (_fadeRemaining <= 0f)
            {
                StopPlayback();
            }
        }

        private void CancelFade()
        {
            _fadeRemaining = 0f;
            if (_source)
            {
                _source.volume = _playbackVolume;
            }
        }

        private void StopPlayback()
        {
            if (_source)
            {
                _source.Stop();
            }
            CancelFade();
        }

        /// <summary>
        /// A load interrupted by disabling is marked deferred so that OnEnable restarts it.
        /// </summary>
        private void OnDisable()
        {
            _inside = false;
            StopPlayback();
            if (_loading != null)
            {
                CancelLoad();
                _deferred = true;
            }
        }

        /// <summary>
        /// Reloads when a load is deferred, nothing is configured yet, or no clip is cached. The
        /// reload is forced only when a path is known and nothing was deferred; a deferred load
        /// gets past the unchanged-file check through _deferred instead.
        /// </summary>
        private void OnEnable()
        {
            if (_loading == null && (_deferred || _path == null || !_clip))
            {
                Configure(!_deferred && _path != null);
            }
        }

        private void Warn()
        {
            if (_warned)
            {
                return;
            }
            _warned = true;
            Plugin.Warn("Hover sound could not load: " + _path +
                ". Use a valid MP3, WAV or Ogg Vorbis file, then run sts reload. " +
                "Convert other formats before using them.");
        }

        private void DisposeRequest()
        {
            _request?.Dispose();
            _request = null;
        }

        /// <summary>
        /// The coroutine is stopped first, so it cannot touch the request after Abort and Dispose.
        /// </summary>
        private void CancelLoad()
        {
            if (_loading != null)
            {
                StopCoroutine(_loading);
            }
            _loading = null;
            if (_request != null)
            {
                _request.Abort();
            }

            ClearPending();
            DisposeRequest();
        }

        private void ClearPending()
        {
            if (_pendingClip)
            {
                Destroy(_pendingClip);
            }
            _pendingClip = null;
        }

        /// <summary>
        /// Releases the source's reference before the clip is destroyed.
        /// </summary>
        private void Clear()
        {
            CancelLoad();
            _deferred = false;
            StopPlayback();
            if (_source)
            {
                _source.clip = null;
            }
            if (_clip)
            {
                Destroy(_clip);
            }
            _clip = null;
        }

        private void OnDestroy()
        {
            Clear();
        }
    }
}
