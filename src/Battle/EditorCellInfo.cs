/*
 * Builds a per-cell material for the editor view. It clones the parent's empty transparent
 * material and texture and stamps the cell id digits at the texture centre. When spawn info is
 * given, it also stamps the spawn index near the top, tinted blue for the hero layer and red
 * otherwise. Digits are copied as 51×64 pixel blocks from the parent's figuresFont strip, where
 * digit d starts at x = d·51.
 */
using System.Collections.Generic;
using UnityEngine;
using Battle1;


namespace Battle
{
    public class EditorCellInfo
    {
        public Material material = null;
        private EditorCell         _parent = null;

        /// <summary>
        /// Pixel size of one digit glyph in figuresFont.
        /// </summary>
        private const int _figureWidth = 51;
        private const int _figureHeidht = 64;

        class SymbolData
        {
            public RectInt source;
            public RectInt dest;
        }

        /// <summary>
        /// Shared buffer that every _getValData call clears and refills, so its result is valid
        /// only until the next call.
        /// </summary>
        private List<SymbolData> _sd = new List<SymbolData>(3);

        public EditorCellInfo(EditorCell parent, SpawnCellInf spawnCellInf, int cellId)
        {
            _parent = parent;

            // create material by clone
            material = GameObject.Instantiate(parent.emptyTransparentMat) as Material;

            Texture2D tex = GameObject.Instantiate(parent.emptyTransparent) as Texture2D;

            _createCellId(tex, cellId);

            if (spawnCellInf != null)
            {
                _createSpawnCellInf(tex, spawnCellInf);
            }

            // Apply uploads the SetPixels changes; without it the material would show the
            // unmodified copy.
            tex.Apply();
            material.mainTexture = tex;
        } // EditorCellInfo()

        static int texSize = 256;
        /// <summary>
        /// Positions assume a 256-pixel texture. Texture y grows upward, so y 64 is the lower band,
        /// 128 the centre and 192 the upper band.
        /// </summary>
        static Vector2 _obstacleModPos = new Vector2(texSize / 2, 64);

        static Vector2 _cellIdPos = new Vector2(texSize / 2, texSize / 2);

        static Vector2 _spawnCellInfPos = new Vector2(texSize / 2, texSize - 64);
        static Color _colorHero = Color.blue;
        static Color _colorEnemy = Color.red;

        private void _createObstacleMod(Texture2D tex, int val)
        {
            _addNumToTexture(tex, val, _obstacleModPos, null);
        }

        private void _createCellId(Texture2D tex, int val)
        {
            _addNumToTexture(tex, val, _cellIdPos, null);
        }

        private void _createSpawnCellInf(Texture2D tex, SpawnCellInf inf)
        {
            // Only LAYER_HERO_10 gets blue; any other layer gets red.
            Color color = (inf.layer == Layers.LAYER_HERO_10) ? _colorHero : _colorEnemy;
            _addNumToTexture(tex, inf.index, _spawnCellInfPos, color);
        }

        /// <summary>
        /// With a background colour, each glyph pixel is mixed half and half with it, alpha
        /// included. Without one, the glyph pixels replace the destination block as they are.
        /// </summary>
        private void _addNumToTexture(Texture2D tex, int val, Vector2 centerPos, Color? backgound)
        {
            List<SymbolData> symbols = _getValData(val, centerPos);

            if (backgound != null)
            {
                foreach (var s in symbols)
                {
                    var color = _parent.figuresFont.GetPixels(s.source.x, s.source.y,
                        s.source.w, s.source.h);
                    for (int i = 0; i < color.Length; ++i)
                    {
                        color[i] = Color.Lerp(color[i], backgound.Value, 0.5f);
                    }
                    tex.SetPixels(s.dest.x, s.dest.y, s.dest.w, s.dest.h, color);
                }
            }
            else
            {
                foreach (var s in symbols)
                {
                    tex.SetPixels(s.dest.x, s.dest.y, s.dest.w, s.dest.h,
                        _parent.figuresFont.GetPixels(s.source.x, s.source.y,
                            s.source.w, s.source.h));
                }
            }
        }

        private List<SymbolData> _getValData(int val, Vector2 centerPos)
        {
            _sd.Clear();


            int xCenter = Mathf.RoundToInt(centerPos.x);
            // xCenter2 is the left edge of a glyph centred on xCenter, used for odd digit counts;
            // yCenter is really the bottom edge of the row.
            int xCenter2 = xCenter - _figureWidth / 2;
            int yCenter = Mathf.RoundToInt(centerPos.y) - _figureHeidht / 2;

            int[] d = _divIntoSymb(val);
            int n = d.Length;

            for (int i = 0; i < d.Length; ++i)
            {
                int digit = d[i];
                SymbolData sd = new SymbolData();

                sd.source = new RectInt(digit * _figureWidth, 0, _figureWidth, _figureHeidht);


                int curX = 0;
                // Example at x 128: two digits start at 77 and 128, so the pair straddles the
                // centre. Three digits use xCenter2 = 103 and start at 52, 103 and 154.
                if ((n % 2) == 0)
                {
                    curX = xCenter - (n / 2 - i) * _figureWidth;
                }
                else
                {
                    curX = xCenter2 - ((n - 1) / 2 - i) * _figureWidth;
                }

                sd.dest = new RectInt(curX, yCenter, _figureWidth, _figureHeidht);

                _sd.Add(sd);
            }

            return _sd;
        } // _getValData()

        private int[] _divIntoSymb(int val)
        {
            // Negative values draw a single 0, since a new int[1] holds zero.
            if (val < 0)
            {
                // unknown int val (error)
                return new int[1];
            }

            // valid information
            if (val < 10)
            {
                return new int[] { val };
            }

            if (val < 100)
            {
                return new int[] { val / 10, val % 10 };
            }

            // Values above 999 are clamped to 999, so at most three glyphs are drawn; for example
            // 457 gives {4, 5, 7}.
            if (val > 999)
            {
                val = 999;
            }

            int d = val % 100;
            return new int[] { val / 100, d / 10, d % 10 };
        }
    } // class EditorCellInfo
} // namespace Battle
