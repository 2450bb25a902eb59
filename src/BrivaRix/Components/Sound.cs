/*
 * A sound request component. The builders create a standalone entity holding one, placed either at
 * SourcePosition or tied to another entity through ParentEntityId. The nullable fields let a
 * request leave its id, distance, position or parent unset.
 */
using Arch.Core;
using BrivaRix.Components.Weapons;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.InteropServices;

namespace BrivaRix.Components;

public struct Sound
{
    public Guid? UniqueSoundId;
    public SoundEffectEnum SoundEffect;
    public bool PlayEffect;
    public bool Is3D;
    public bool Looping;
    public float? MaxDistance;
    public Tuple<float, float> PitchRandomVariation;
    public Vector3? SourcePosition;
    public int? ParentEntityId;
}
