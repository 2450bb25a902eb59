global using Microsoft.Xna.Framework;
global using Arch.Core.Extensions;
