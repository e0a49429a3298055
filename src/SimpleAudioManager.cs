/*
 * Plays music through MediaPlayer and sound effects through fixed pools of SoundEffectInstance, as
 * a GameComponent whose Update must run each frame. The constructor loads every song and sound by
 * name and prebuilds fifteen instances each for enemy lasers, player lasers and explosions, reused
 * by cutting off a busy one. Other sounds get a fresh instance in one of fifteen general slots,
 * which Update disposes once stopped. Update also forgets a song MediaPlayer has stopped and steps
 * any volume fade. Disabling the component pauses slot sounds; enabling resumes them.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Media;
using SpaceFighter4;
using SpaceFighter4.Managers;


public class SimpleAudioManager : GameComponent
{
    /// <summary>
    /// Size of every pool; past it extra general sounds are dropped, and lasers or explosions cut a
    /// playing one off.
    /// </summary>
    private const int MaxSounds = 15;

    /// <summary>
    /// Separate ContentManager sharing the game's services and root, so UnloadContent frees only
    /// the audio loaded here.
    /// </summary>
    private ContentManager _content;

    private Dictionary<string, Song> _songs = new Dictionary<string, Song>();
    private Song _currentSong;

    private Dictionary<string, SoundEffect> _sounds = new Dictionary<string, SoundEffect>();
    private SoundEffectInstance mMenuSound;

    private SoundEffectInstance[] mPlayerLaserSounds = new SoundEffectInstance[MaxSounds];
    private SoundEffectInstance[] mLaserSounds = new SoundEffectInstance[MaxSounds];
    private SoundEffectInstance[] mExplosionSounds = new SoundEffectInstance[MaxSounds];
    /// <summary>
    /// General slots, where null means free. Looping alarm and gravity sounds live here too, found
    /// through mAlarmIndex and mGravityIndex, and -1 there means none is tracked.
    /// </summary>
    private SoundEffectInstance[] _playingSounds = new SoundEffectInstance[MaxSounds];

    private bool _isMusicPaused;
    private bool _isFading;
    private MusicFadeEffect _fadeEffect;

    /// <summary>
    /// Slot each pool handed out last; the pickers use it to choose which busy instance to cut off.
    /// </summary>
    private int mLastPlayerLaserIndex;
    private int mLastLaserIndex;
    private int mLastExplosionIndex;

    /// <summary>
    /// The listener stays at the origin and only takes its orientation from Globals.mListenerWorld;
    /// emitters are placed relative to the listener's world position.
    /// </summary>
    private AudioListener mListener = new AudioListener();
    private AudioEmitter mEmitter = new AudioEmitter();

    private float mMusicVolume;
    private int mAlarmIndex = -1;
    private float mScale = 0.000000001f;
    private int mGravityIndex = -1;
    public string CurrentSong { get; private set; }
    /// <summary>
    /// Applied to MediaPlayer at once; a fade changes MediaPlayer.Volume without changing this
    /// value.
    /// </summary>
    public float MusicVolume 
    { 
        get
        {
            return mMusicVolume;
        }
        set
        {
            mMusicVolume = value;
            MediaPlayer.Volume = mMusicVolume;
        }
    }
    public float SoundVolume { get; set; }
    public bool IsSongActive { get { return _currentSong != null && MediaPlayer.State != MediaState.Stopped; } }
    public bool IsSongPaused { get { return _currentSong != null && _isMusicPaused; } }

    /// <summary>
    /// Linear ramp from SourceVolume to TargetVolume; Update clamps elapsed time to the duration,
    /// so the last GetVolume is exactly the target. From 1.0 to 0.0 over 2 s gives 0.75 after 0.5
    /// s. A zero duration would divide by zero ticks, which FadeSong refuses.
    /// </summary>
    private struct MusicFadeEffect
    {
        public float SourceVolume;
        public float TargetVolume;
        private TimeSpan _time;
        private TimeSpan _duration;

        public MusicFadeEffect(float sourceVolume, float targetVolume, TimeSpan duration)
        {
            SourceVolume = sourceVolume;
            TargetVolume = targetVolume;
            _time = TimeSpan.Zero;
            _duration = duration;
        }

        public bool Update(TimeSpan time)
        {
            _time += time;
            if (_time >= _duration)
            {
                _time = _duration;
                return true;
            }

            return false;
        }

        public float GetVolume()
        {
            return MathHelper.Lerp(SourceVolume, TargetVolume, (float)_time.Ticks / (float)_duration.Ticks);
        }
    }

    public SimpleAudioManager(Game game) : base(game)
    {
        _content = new ContentManager(game.Content.ServiceProvider, game.Content.RootDirectory);


        LoadSong("Blue Atmosphere", "Sound\\Music\\Blue Atmosphere");
        LoadSong("Burning Ambition", "Sound\\Music\\Burning Ambition");
        LoadSong("SpaceIdea2", "Sound\\Music\\SpaceIdea2");
        LoadSong("SpaceIdea3", "Sound\\Music\\SpaceIdea3");


        LoadSound("EnginePod", "Sound\\Sounds\\EnginePod");
        LoadSound("ScaryLaser", "Sound\\Sounds\\ScaryLaser");
        LoadSound("ShieldPod", "Sound\\Sounds\\ShieldPod");
        LoadSound("MissileLaunch", "Sound\\Sounds\\MissileLaunch");
        LoadSound("GravityHit", "Sound\\Sounds\\GravityHit");
        LoadSound("SlowPodHit", "Sound\\Sounds\\SlowPodHit");
        LoadSound("NukeHit", "Sound\\Sounds\\NukeHit");
        LoadSound("Explosion", "Sound\\Sounds\\Explosion");
        LoadSound("WarpIn", "Sound\\Sounds\\WarpIn");
        LoadSound("AlarmLow", "Sound\\Sounds\\AlarmLow");
        LoadSound("EnergyCharge", "Sound\\Sounds\\EnergyCharge");
        LoadSound("EnergyLaunch", "Sound\\Sounds\\EnergyLaunch");
        LoadSound("MenuCancel", "Sound\\Sounds\\menu_cancel");
        LoadSound("MenuChange", "Sound\\Sounds\\menu_change");
        LoadSound("MenuSelect", "Sound\\Sounds\\menu_select");

        // Enemy and player lasers share one SoundEffect but use separate pools, so neither kind
        // cuts off the other.
        SoundEffect laser;
        if (!_sounds.TryGetValue("ScaryLaser", out laser))
            throw new ArgumentException(string.Format("Sound '{0}' not found", "ScaryLaser"));

        for (int i = 0; i < MaxSounds; i++)
        {
            mLaserSounds[i] = laser.CreateInstance();
            mPlayerLaserSounds[i] = laser.CreateInstance();
        }


        SoundEffect explosion;
        if (!_sounds.TryGetValue("Explosion", out explosion))
            throw new ArgumentException(string.Format("Sound '{0}' not found", "Explosion"));

        for (int i = 0; i < MaxSounds; i++)
        {
            mExplosionSounds[i] = explosion.CreateInstance();
        }

        // Both volumes stay zero until the storage manager raises LoadEvent.
        Globals.mStorageManager.LoadEvent += OnLoadEvent;
    }

    public void OnLoadEvent(object sender, EventArgs args)
    {
        // Saved settings are scaled to a quarter, so a saved 1.0 plays at 0.25.
        MusicVolume = Globals.mStorageManager.MusicVolume * 0.25f;
        SoundVolume = Globals.mStorageManager.SoundVolume * 0.25f;
    }

    public void LoadSong(string songName)
    {
        LoadSong(songName, songName);
    }

    public void LoadSong(string songName, string songPath)
    {
        // Loading a name twice throws instead of replacing the song; LoadSound does the same for
        // sounds.
        if (_songs.ContainsKey(songName))
            throw new InvalidOperationException(string.Format("Song '{0}' has already been loaded", songName));

        _songs.Add(songName, _content.Load<Song>(songPath));
    }

    public void LoadSound(string soundName)
    {
        LoadSound(soundName, soundName);
    }

    public void LoadSound(string soundName, string soundPath)
    {
        if (_sounds.ContainsKey(soundName))
            throw new InvalidOperationException(string.Format("Sound '{0}' has already been loaded", soundName));

        _sounds.Add(soundName, _content.Load<SoundEffect>(soundPath));
    }

    public void UnloadContent()
    {
        _content.Unload();
    }

    public void PlaySong(string songName)
    {
        PlaySong(songName, false);
    }

    public void PlaySong(string songName, bool loop)
    {
        // Requesting the song already loaded does nothing, even while paused. Update clears
        // _currentSong once MediaPlayer stops, so a finished song starts again when requested.
        if (CurrentSong != songName || _currentSong == null)
        {
            // Stop first so MediaPlayer never has two songs queued; if the name is then missing,
            // _currentSong has already been set to null by TryGetValue, so the next request plays.
            if (_currentSong != null)
                MediaPlayer.Stop();

            if (!_songs.TryGetValue(songName, out _currentSong))
                throw new ArgumentException(string.Format("Song '{0}' not found", songName));

            CurrentSong = songName;
            _isMusicPaused = false;
            MediaPlayer.IsRepeating = loop;
            MediaPlayer.Volume = MusicVolume;
            MediaPlayer.Play(_currentSong);
        }
        
    }

    public void PauseSong()
    {
        if (_currentSong != null && !_isMusicPaused)
        {
            // While disabled only the flag changes; ResumeSong mirrors this, so the paused state
            // is tracked without touching MediaPlayer.
            if (Enabled)
            {
                MediaPlayer.Pause();
            }
            _isMusicPaused = true;
        }
    }

    public void ResumeSong()
    {
        if (_currentSong != null && _isMusicPaused)
        {
            if (Enabled)
            {
                MediaPlayer.Resume();
            }
            _isMusicPaused = false;
        }
    }

    public void StopSong()
    {
        // _currentSong stays set; the next Update sees MediaPlayer stopped and clears the song
        // fields.
        MediaPlayer.Stop();
        _isMusicPaused = false;
    }

    public void FadeSong(float targetVolume, TimeSpan duration)
    {
        if (duration <= TimeSpan.Zero)
            throw new ArgumentException("Duration must be a positive value");

        // Starts from the current MediaPlayer volume, including one left by a half-finished fade,
        // and replaces any running fade.
        _fadeEffect = new MusicFadeEffect(MediaPlayer.Volume, targetVolume, duration);
        _isFading = true;
    }

    public void CancelFade(FadeCancelOptions option)
    {
        if (_isFading)
        {
            // Source and Target snap the volume to that end of the fade; any other option leaves
            // it where the fade reached.
            switch (option)
            {
                case FadeCancelOptions.Source:
                    MediaPlayer.Volume = _fadeEffect.SourceVolume;
                    break;
                case FadeCancelOptions.Target:
                    MediaPlayer.Volume = _fadeEffect.TargetVolume;
                    break;
            }

            _isFading = false;
        }
    }

    public int PlaySound(string soundName)
    {
        return PlaySound(soundName, SoundVolume, 0, 0);
    }

    public void PlaySound(string soundName, float volume)
    {
        PlaySound(soundName, volume, 0, 0);
    }

    public void PlaySound(string soundName, Vector3 pos)
    {
        int index = -1;

        // The offset is scaled by its squared length times mScale, so heard distance grows with
        // the cube of real distance: length 1000 gives 1e6 * 1e-9 = 0.001 and an emitter 1 unit
        // away, while length 100 ends up 0.001 units away.
        Vector3 translation = Vector3.Subtract(pos, Globals.mListenerWorld.Translation);

        mListener.Forward = Globals.mListenerWorld.Forward;
        mListener.Up = Globals.mListenerWorld.Up;

        mEmitter.Position = translation;
        mEmitter.Position *= (translation.LengthSquared() * mScale);


        if (soundName == "ScaryLaser")
        {
            index = GetLaserSoundIndex();
            // mLastLaserIndex already holds the slot just picked, so from index 4 up a shot plays
            // at a quarter of SoundVolume instead of half; explosions drop to half from index 6.
            mLaserSounds[index].Volume = (mLastLaserIndex > 3)  ? SoundVolume * 0.25f : SoundVolume * 0.5f;
            mLaserSounds[index].Apply3D(mListener, mEmitter);
            mLaserSounds[index].Play();
        }
        else if (soundName == "Explosion")
        {
            index = GetExplosionSoundIndex();            
            mExplosionSounds[index].Volume = (mLastExplosionIndex > 5) ? SoundVolume * 0.5f : SoundVolume;
            mExplosionSounds[index].Apply3D(mListener, mEmitter);
            mExplosionSounds[index].Play();
        }
        else
        {
            SoundEffect sound;

            if (!_sounds.TryGetValue(soundName, out sound))
                throw new ArgumentException(string.Format("Sound '{0}' not found", soundName));

            // With all slots taken the sound is not played. A sound started while disabled is
            // paused at once so OnEnabledChanged can resume it.
            index = GetAvailableSoundIndex();
            if (index >= 0)
            {
                _playingSounds[index] = sound.CreateInstance();
                _playingSounds[index].Volume = SoundVolume;
                _playingSounds[index].Apply3D(mListener, mEmitter);
                _playingSounds[index].Play();
                if (!Enabled)
                    _playingSounds[index].Pause();
            }

        }
    }

    /// <summary>
    /// Returns the slot used, or -1 for menu sounds and for sounds dropped for want of a slot.
    /// ScaryLaser here uses the player pool, at half the given volume and without 3D placement.
    /// </summary>
    public int PlaySound(string soundName, float volume, float pitch, float pan)
    {
        int index = -1;

        if (soundName == "ScaryLaser")
        {

            index = GetPlayerLaserSoundIndex();
            mPlayerLaserSounds[index].Volume = volume * 0.5f;
            mPlayerLaserSounds[index].Play();

        }
        else
        {
            SoundEffect sound;

            if (!_sounds.TryGetValue(soundName, out sound))
                throw new ArgumentException(string.Format("Sound '{0}' not found", soundName));
            if (soundName.StartsWith("Menu"))
            {
                // Menu sounds share one instance outside the slots; disposing the previous one
                // cuts it off when the next plays.
                if (mMenuSound != null)
                    mMenuSound.Dispose();
                mMenuSound = sound.CreateInstance();
                mMenuSound.Volume = volume;
                mMenuSound.Pitch = pitch;
                mMenuSound.Pan = pan;
                mMenuSound.Play();
            }
            else
            {
                index = GetAvailableSoundIndex();
                if (index >= 0)
                {
                    _playingSounds[index] = sound.CreateInstance();
                    _playingSounds[index].Volume = volume;
                    _playingSounds[index].Pitch = pitch;
                    _playingSounds[index].Pan = pan;
                    // GravityHit loops until stopped and only one is tracked: the previous one is
                    // stopped before mGravityIndex moves to the new slot.
                    if (soundName == "GravityHit")
                    {
                        StopGravitySound(mGravityIndex);
                        _playingSounds[index].IsLooped = true;
                        mGravityIndex = index;
                    }
                    _playingSounds[index].Play();
                    if (!Enabled)
                        _playingSounds[index].Pause();
                }
            }
        }

        return index;
    }
    public void StopGravitySound(int index)
    {
        if (index < 0) return;
        if (_playingSounds[index] == null) return;
        // The index is cleared only if the instance had not already stopped.
        if (_playingSounds[index].State != SoundState.Stopped)
        {
            _playingSounds[index].Stop(true);
            mGravityIndex = -1;
        }
    }
    public void StopAllSounds()
    {
        // Stopping the tracked loops first resets their indices; a leftover mAlarmIndex would keep
        // PlayAlarm from starting again.
        StopGravitySound(mGravityIndex);
        StopAlarms();
        for (int i = 0; i < _playingSounds.Length; i++)
        {
            if (_playingSounds[i] != null)
            {
                _playingSounds[i].Stop(true);
                _playingSounds[i].Dispose();
                _playingSounds[i] = null;
            }
            
        }

        for (int i = 0; i < mLaserSounds.Length; i++)
        {
            mLaserSounds[i].Stop(true);
        }

        for (int i = 0; i < mExplosionSounds.Length; i++)
        {
            mExplosionSounds[i].Stop(true);
        }
    }
    public void PlayAlarm(int shieldStrength)
    {
        string soundName = "AlarmLow";
        // Starts one looping alarm at a fixed 0.25, independent of SoundVolume, and ignores calls
        // while one is tracked or the component is disabled.
        if (mAlarmIndex < 0 && Enabled)
        {
            SoundEffect sound;

            int index = -1;
            index = GetAvailableSoundIndex();
            if (!_sounds.TryGetValue(soundName, out sound))
                throw new ArgumentException(string.Format("Sound '{0}' not found", soundName));

            if (index >= 0)
            {
                _playingSounds[index] = sound.CreateInstance();
                _playingSounds[index].Volume = 0.25f;
                _playingSounds[index].IsLooped = true;
                _playingSounds[index].Play();
                mAlarmIndex = index;
                if (!Enabled)
                    _playingSounds[index].Pause();
            }
        }
    }

    public void StopAlarms()
    {
        if (mAlarmIndex < 0) return;
        if (_playingSounds[mAlarmIndex] == null) return;
        if (_playingSounds[mAlarmIndex].State != SoundState.Stopped)
        {
            _playingSounds[mAlarmIndex].Stop(true);
            mAlarmIndex = -1;
        }
    }

    public override void Update(GameTime gameTime)
    {
        // Disposing finished sounds frees their slots for GetAvailableSoundIndex; looping alarm
        // and gravity sounds stay until stopped.
        for (int i = 0; i < _playingSounds.Length; i++)
        {
            if (_playingSounds[i] != null && _playingSounds[i].State == SoundState.Stopped)
            {
                _playingSounds[i].Dispose();
                _playingSounds[i] = null;
            }
        }

        if (_currentSong != null && MediaPlayer.State == MediaState.Stopped)
        {
            _currentSong = null;
            CurrentSong = null;
            _isMusicPaused = false;
        }

        // A paused song holds the fade. If MediaPlayer is not playing, the fade is dropped and the
        // volume stays where it reached.
        if (_isFading && !_isMusicPaused)
        {
            if (_currentSong != null && MediaPlayer.State == MediaState.Playing)
            {
                if (_fadeEffect.Update(gameTime.ElapsedGameTime))
                {
                    _isFading = false;
                }

                MediaPlayer.Volume = _fadeEffect.GetVolume();
            }
            else
                _isFading = false;
        }

        base.Update(gameTime);
    }

    protected override void OnEnabledChanged(object sender, EventArgs args)
    {
        // Only the general slots are paused and resumed; the laser, explosion and menu instances
        // are not.
        if (Enabled)
        {
            for (int i = 0; i < _playingSounds.Length; i++)
            {
                if (_playingSounds[i] != null && _playingSounds[i].State == SoundState.Paused)
                {
                    _playingSounds[i].Resume();
                }
            }
        }
        else
        {
            for (int i = 0; i < _playingSounds.Length; i++)
            {
                if (_playingSounds[i] != null && _playingSounds[i].State == SoundState.Playing)
                {
                    _playingSounds[i].Pause();
                }
            }
        }

        base.OnEnabledChanged(sender, args);
    }

    private int GetAvailableSoundIndex()
    {
        // A finished sound still holds its slot until Update disposes it.
        for (int i = 0; i < _playingSounds.Length; i++)
        {
            if (_playingSounds[i] == null)
                return i;
        }

        return -1;
    }
    /// <summary>
    /// Prefers the first stopped instance; if all are busy it cuts off the one after the last
    /// handed out, wrapping to 0. With last index 6 it stops and returns 7; with 14 it returns 0.
    /// The laser and explosion pickers work the same way.
    /// </summary>
    private int GetPlayerLaserSoundIndex()
    {
        for (int i = 0; i < mPlayerLaserSounds.Length; i++)
        {
            if (mPlayerLaserSounds[i].State == SoundState.Stopped)
            {
                mLastPlayerLaserIndex = i;
                return i;
            }
        }
        mLastPlayerLaserIndex += 1;
        if (mLastPlayerLaserIndex < mPlayerLaserSounds.Length)
        {
            mPlayerLaserSounds[mLastPlayerLaserIndex].Stop(true);
            return mLastPlayerLaserIndex;
        }
        mLastPlayerLaserIndex = 0;
        mPlayerLaserSounds[0].Stop(true);
        return 0;
    }
    private int GetLaserSoundIndex()
    {
        for (int i = 0; i < mLaserSounds.Length; i++)
        {
            if (mLaserSounds[i].State == SoundState.Stopped)
            {
                mLastLaserIndex = i;
                return i;
            }
        }
        mLastLaserIndex += 1;
        if (mLastLaserIndex < mLaserSounds.Length)
        {
            mLaserSounds[mLastLaserIndex].Stop(true);
            return mLastLaserIndex;
        }
        mLastLaserIndex = 0;
        mLaserSounds[0].Stop(true);
        return 0;
    }
    private int GetExplosionSoundIndex()
    {
        for (int i = 0; i < mExplosionSounds.Length; i++)
        {
            if (mExplosionSounds[i].State == SoundState.Stopped)
            {
                mLastExplosionIndex = i;
                return i;
            }
        }
        mLastExplosionIndex += 1;
        if (mLastExplosionIndex < mExplosionSounds.Length)
        {
            mExplosionSounds[mLastExplosionIndex].Stop(true);
            return mLastExplosionIndex;
        }
        mLastExplosionIndex = 0;
        mExplosionSounds[0].Stop(true);
        return 0;
    }
}
