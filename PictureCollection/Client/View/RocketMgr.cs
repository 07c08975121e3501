/*
 * Runs a fixed number of firework rockets, each paired with its own particle system manager
 * created once in Init. Update advances each manager and rocket, and whenever a rocket reports
 * Inactive it is replaced by a new rocket with fresh random launch values that reuses the same
 * particle manager. Draw renders each manager before its rocket. A count of zero leaves both
 * arrays empty, so Update and Draw do nothing, while a negative count makes the array creation
 * throw.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Libs.Render.Particles;
using Libs.Services.Audio;
using PictureCollection.EngineBridge;


namespace PictureCollection.Client.View {

    internal class RocketMgr {

        GameBaseServices m_baseServices;
        ParticleSystemManager[] m_psMgr = null;
        Rocket[] m_rocket = null;
        int m_NofRockets;

        public RocketMgr( GameBaseServices baseServices, int nofRockets ) {
            m_baseServices = baseServices;
            this.m_NofRockets = nofRockets;
            Init();
        }

        private void Init() {

            // rockets
            m_rocket = new Rocket[m_NofRockets];
            m_psMgr = new ParticleSystemManager[m_NofRockets];
            AudioMgr audioMgr = m_baseServices.AudioMgr;
            int fireworkBoomId = m_baseServices.SoundEffects.FireworkBoomId;
            for ( int i = 0; i < m_NofRockets; i++ ) {
				m_psMgr[i] = new ParticleSystemManager( m_baseServices.Device, m_baseServices.ContentMgr,
						m_baseServices.UITexMgr.MenuArrow, m_baseServices.IsWideScreen );
                // Prepare(1) is called once per manager here, and replacement rockets reuse the
                // prepared manager without calling it again.
                m_psMgr[i].Prepare( 1 );
                // The first launch values are drawn around zero horizontally (Random(0, 30) - 15)
                // and with their own vertical and depth ranges.
                int rkX = (int)m_baseServices.Randomizer.Random(0, 30) - 15;
                int rkY = (int)m_baseServices.Randomizer.Random(12, 30);
                int rkZ = (int)m_baseServices.Randomizer.Random(120, 300);
                Texture2D texStar = m_baseServices.TexMgr.GetPointSprite( TexPointSprite.Circle );
                Texture2D texStar2 = m_baseServices.TexMgr.GetPointSprite( TexPointSprite.Star2 );
                Point refPoint = new Point( 960, 1080 );
                m_rocket[i] = new Rocket( m_baseServices.SpriteBatchEx, audioMgr, fireworkBoomId,
                    m_psMgr[i], texStar, texStar2, refPoint, rkX, rkY, rkZ);
                m_rocket[i].SetTexture(m_baseServices.TexMgr.GetPointSprite(TexPointSprite.Star4));
            }
        }

        public void Update() {

            // update rockets
            for ( int i = 0; i < m_NofRockets; i++ ) {
                m_psMgr[i].Update();
                m_rocket[i].Update();
                if ( m_rocket[i].Inactive ) {
                    // Replacement rockets use a wider horizontal spread, a higher vertical range
                    // of 24 to 32 and a narrower depth range of 180 to 240 than the first launch.
                    int rkX = (int)m_baseServices.Randomizer.Random(0, 50) - 25;
                    int rkY = (int)m_baseServices.Randomizer.Random(24, 32);
                    int rkZ = (int)m_baseServices.Randomizer.Random(180, 240);
                    Texture2D texStar = m_baseServices.TexMgr.GetPointSprite( TexPointSprite.Circle );
                    Texture2D texStar2 = m_baseServices.TexMgr.GetPointSprite( TexPointSprite.Star2 );
                    AudioMgr audioMgr = m_baseServices.AudioMgr;
                    int fireworkBoomId = m_baseServices.SoundEffects.FireworkBoomId;
                    Point refPoint = new Point(960, 1080);
                    m_rocket[i] = new Rocket( m_baseServices.SpriteBatchEx, audioMgr, fireworkBoomId,
                        m_psMgr[i], texStar, texStar2, refPoint, rkX, rkY, rkZ);
                    m_rocket[i].SetTexture(m_baseServices.TexMgr.GetPointSprite(TexPointSprite.Star4));
                }
            }
        }

        public void Draw() {
            // draw rockets
            for ( int i = 0; i < m_NofRockets; i++ ) {
                m_psMgr[i].Draw();
                m_rocket[i].Draw();
            }
        }
    }
}
