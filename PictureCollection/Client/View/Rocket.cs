/*
 * Simulates one firework rocket in pixel space. It climbs from its start point, loses upward speed
 * by a constant amount each Update, and bursts when that speed reaches zero. A trail particle
 * system follows it while Flying. At the apex the trail emitter is moved out of view, an explosion
 * system is spawned at the rocket and a sound plays. ttl then counts the burst down, after which
 * both systems are killed and the rocket reports Inactive. ConfigurePS picks trail or burst
 * settings from the current state.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Services.Audio;
using Libs.Render.Particles;
using Libs.Render.Particles.Basic;
using Libs.Util;
using Libs.Util.Xna;

namespace PictureCollection.Client.View {
	public class Rocket {
		private enum State {Flying, Exploding, Inactive}
			
		/// <summary>
		/// Not set in the constructor, so it starts at Flying, the enum's first value. ConfigurePS
		/// relies on that to choose the trail settings.
		/// </summary>
		private State			m_state;
		private Vector2			m_position;
		private AudioMgr		m_audioMgr;
		private int				m_soundBoom;

		private float			m_angle;
		private Vector2			m_speed;
		/// <summary>
		/// The number of updates the burst lasts. The constructor also uses it to pick the colour.
		/// </summary>
		private int				m_ttl;
		
		private Texture2D		m_texRocket;
		private SpriteBatchEx	m_spriteBatchEx;
		private Rectangle		m_dstRect = new Rectangle();

		private IParticleSystem m_psSystemFlight;
		private IParticleSystem	m_psSystemExpl;

		private Texture2D		m_texSmoke;
		private Texture2D		m_texStar;
		private ParticleSystemManager m_psMgr;

		private Color m_color;
							
		public Rocket(SpriteBatchEx spriteBatchEx, AudioMgr audioMgr, int soundId, ParticleSystemManager psMgr, Texture2D smoke, Texture2D stars, 
				Point position, float angle, float speed, int ttl) {
			m_spriteBatchEx			= spriteBatchEx;
			m_audioMgr				= audioMgr;
			m_soundBoom				= soundId;
			m_position.X			= position.X;
			m_position.Y			= position.Y;
			m_angle					= MathHelper.ToRadians(angle);
			// The angle is in degrees from straight up: 0 gives speed (0, speed), and 90 gives
			// (speed, 0), pointing right.
			m_speed					= new Vector2((float) Math.Sin(m_angle) * speed, (float) Math.Cos(m_angle) * speed);
			m_ttl					= ttl;
			// Room for two systems: the trail and the later explosion.
			m_psMgr					= psMgr; m_psMgr.Prepare(2);
			m_psSystemFlight   		= m_psMgr.Spawn(ParticleSystemType.Basic);
			m_texStar				= stars;
			m_texSmoke				= smoke;
			// Colour comes from ttl modulo 3; for example, ttl 7 gives 1, which is green.
			int mod					= ttl % 3;
			
			if(mod == 0){
				m_color = Color.Red;
			} else if(mod == 1){
				m_color = Color.Green;
			}else {
				m_color = Color.Blue;
			}
			ConfigurePS(m_psSystemFlight, m_texSmoke);

		}

		public void SetTexture(Texture2D tex) {
			if(tex != m_texRocket) {
				m_texRocket	= tex;
				// The destination size follows the texture, or is zero for null. Draw skips a null
				// texture anyway.
				m_dstRect.Width = m_texRocket == null? 0 : m_texRocket.Width;
				m_dstRect.Height = m_texRocket == null? 0 : m_texRocket.Height;
			}
		}

		public void Update() {
			m_position.X 				+= m_speed.X;
			// Y is subtracted because screen Y grows downward, so a positive speed.Y moves the
			// rocket up.
			m_position.Y 				-= m_speed.Y;
			m_dstRect.X	 				= (int) Math.Round(m_position.X);
			m_dstRect.Y					= (int) Math.Round(m_position.Y);
			// With angle 0 and speed 10, speed.Y first reaches zero or below on the 21st update
			// (10 - 21 × 0.492 < 0), which triggers the burst.
			m_speed.Y					-= 0.49198198f;

			if(m_state == State.Flying && m_speed.Y <= 0) {
				// (-2,-2) lies outside the -1..1 range the conversion produces, so the trail
				// emitter moves out of view instead of being killed now.
				m_psSystemFlight.Emitter.Position 	= new Vector3(-2, -2, 0);
				// The state must change before ConfigurePS so the explosion settings are chosen.
				m_state								= State.Exploding;
				m_psSystemExpl						= m_psMgr.Spawn(ParticleSystemType.Basic);
				ConfigurePS(m_psSystemExpl, m_texStar);

				const int w							= 1920; const int moveX = 0/* must be counter offset X*/;
				const int h							= 1080;
				
				// Pixel-to-range conversion: X values 0, 960 and 1920 map to -1, 0 and 1. Y is
				// negated, so the top edge becomes +1.
				m_psSystemExpl.Emitter.Position 	= new Vector3((((float) (m_position.X + moveX) / (float) w) - 0.5f) * 2f, -(((float) m_position.Y / (float) h) - 0.5f) * 2f, 0);
				if(m_audioMgr != null) {
					m_audioMgr.Play(m_soundBoom);
				}
			}

			if(m_state == State.Exploding) {
				// The count starts on the apex update itself, so the burst lasts ttl updates. A
				// ttl of 0 or below ends it on that first update.
				if(--m_ttl <= 0) {
					m_psMgr.Kill(m_psSystemFlight); m_psMgr.Kill(m_psSystemExpl);
					m_psSystemFlight = null; m_psSystemExpl = null;
					m_state			= State.Inactive;
				}
			}

			// The trail emitter follows the rocket only while it is Flying.
			if(m_psSystemFlight != null && m_state == State.Flying){ //set new position for ps
				const int w							= 1920; const int moveX = 0;				//must be counter offsetX
				const int h							= 1080;
				m_psSystemFlight.Emitter.Position 	= new Vector3((((float) (m_position.X + moveX) / (float) w) - 0.5f) * 2f, -(((float) m_position.Y / (float) h) - 0.5f) * 2f, 0);
			}
				
		}
		
		public void Draw() {
			// The sprite is only drawn while Flying; the burst is shown by the particle systems
			// alone.
			if(m_texRocket != null  && m_state == State.Flying) {
				m_spriteBatchEx.Begin();
				// The texture centre is the origin, so m_dstRect's X and Y mark the rocket's
				// centre. The rotation shifts the flight angle by about a quarter turn.
				m_spriteBatchEx.Draw(m_texRocket, m_dstRect, null, Color.White, m_angle - 1.57f, // rotate counter clockwise
					new Vector2((m_texRocket.Width/2), (m_texRocket.Height/2)), SpriteEffects.None, 0);
				m_spriteBatchEx.End();

			}
		}

		public bool Inactive {
			get {return m_state == State.Inactive;}
		}

		private void ConfigurePS(IParticleSystem ps, Texture2D tex) {
			// If the emitter is not the Basic type, the system is left unconfigured.
			Libs.Render.Particles.Basic.Emitter emitter = ps.Emitter as Emitter;
		
			if(emitter != null) {
				// Trail settings: additive blending, a slight upward force, and a few slow
				// particles per frame.
				if(m_state == State.Flying) {
					ps.SourceBlend					= Blend.SourceAlpha;
					ps.DestinationBlend				= Blend.One;
					ps.Force						= new Vector3(0, 0.00002f, 0);
					ps.Texture						= tex;
				
					emitter.ExScheme				= true;
					emitter.Position				= new Vector3(2, 2, 0);
					emitter.EmitterDecayTime		= -1;		
					emitter.EmitterDecay			= 0;	
					emitter.EmitsPerFrame			= 5;
					emitter.EmitsPerFrameVar		= 3;		
					emitter.Decay					= 80;				
					emitter.DecayVar				= 20;	
					emitter.StartSize				= 40;			
					emitter.StartSizeVar			= 10;	
					emitter.EndSize					= 10;				
					emitter.EndSizeVar				= 5;	
					emitter.Speed					= 0.001f;
					emitter.SpeedVar				= 0.0005f;	
				
					// The start colour matches the rocket's colour, and the end colour is
					// transparent black.
					if(m_color == Color.Red) {
						emitter.StartColor			= new Vector4(1f, 0f, 0f, 1f);
						emitter.StartColorVar		= new Vector4(0.2f, 0.4f, 0.4f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.3f, 0.1f, 0.1f, 0f);
					} else if(m_color == Color.Green) {
						emitter.StartColor			= new Vector4(0f, 1f, 0f, 1f);
						emitter.StartColorVar		= new Vector4(0.4f, 0.2f, 0.4f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.1f, 0.3f, 0.1f, 0f);
					} else {
						emitter.StartColor			= new Vector4(0f, 0f, 1f, 1f);
						emitter.StartColorVar		= new Vector4(0.4f, 0.4f, 0.2f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.1f, 0.1f, 0.2f, 0f);
					}
					emitter.Yaw						= 0;	
					emitter.YawVar					= 0;			
					emitter.Pitch					= 0;			
					emitter.PitchVar				= MathHelper.TwoPi;
				}

				// Burst settings: about 700 particles per frame, faster spread, and a downward
				// force instead of the trail's upward one.
				if(m_state == State.Exploding) {
					ps.SourceBlend					= Blend.BlendFactor;
					ps.DestinationBlend				= Blend.One;
					ps.Force						= new Vector3(0, -0.00005f, 0);
					ps.Texture						= tex;
				
					emitter.Position				= new Vector3(2, 2, 0);
					emitter.EmitterDecayTime		= 1;		
					emitter.EmitterDecay			= 1;	
					emitter.EmitsPerFrame			= 700;
					emitter.EmitsPerFrameVar		= 100;		
					emitter.Decay					= 100;				
					emitter.DecayVar				= 30;	
					emitter.StartSize				= 22;			
					emitter.StartSizeVar			= 5;	
					emitter.EndSize					= 6;				
					emitter.EndSizeVar				= 4;	
					emitter.Speed					= 0.006f;
					emitter.SpeedVar				= 0.004f;	
				
					if(m_color == Color.Red) {
						emitter.StartColor			= new Vector4(1f, 0f, 0f, 1f);
						emitter.StartColorVar		= new Vector4(0.2f, 0.4f, 0.4f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.3f, 0.1f, 0.1f, 0f);
					} else if(m_color == Color.Green) {
						emitter.StartColor			= new Vector4(0f, 1f, 0f, 1f);
						emitter.StartColorVar		= new Vector4(0.4f, 0.2f, 0.4f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.1f, 0.3f, 0.1f, 0f);
					} else {
						emitter.StartColor			= new Vector4(0f, 0f, 1f, 1f);
						emitter.StartColorVar		= new Vector4(0.4f, 0.4f, 0.2f, 0.1f);
						emitter.EndColor			= new Vector4();
						emitter.EndColorVar			= new Vector4(0.1f, 0.1f, 0.2f, 0f);
					}
					emitter.Yaw						= 0;	
					emitter.YawVar					= 0;			
					emitter.Pitch					= 0;			
					emitter.PitchVar				= MathHelper.TwoPi;
				}				
			}
		}
	}
} 
