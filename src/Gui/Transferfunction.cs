using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace bridaNo.Gui
{
    class Transferfunction : VisXnaConrol
    {
        int scaleX = 255;
        int scaleY = 255;

        // Nur für Größe der MainForm Transfer Funktion
        int minWidth = 256;
        int minHeight = 150;

        //Die größer der Regelpunkte Texture
        int cpTexWidth = 9;
        int cpTexHeight = 9;
        
        BasicEffect effect;

        private SortedDictionary<int, TransferControlPoint> controlPointValues;
        private SortedDictionary<float, float> densityIsoValues;

        private bool enableTransferFunction;

        private VertexPositionColor[] densityPoints;
        private VertexPositionColor[] controlPoints;

        private bool drawDensityFunction;

        SpriteBatch spriteBatch;
        ContentManager content;

        Texture2D transparentPattern;

        Texture2D tfBackground;
        Texture2D controlPointTex;

        Color[] tfBackgroundColor;

        bool updateIsoValues;
        bool getControlPoints, setControlPoints;

        private System.Drawing.Size lastSize;
        private bool sizeChanged;

        System.Drawing.Size defaultSize = new System.Drawing.Size(256, 256);


        public bool EnableTransferFunction
        {
            set { enableTransferFunction = value; }
        }
        public bool DensityFunction
        {
            set { drawDensityFunction = value; }
        }
        public bool UpdateIsoValues
        {
            set { updateIsoValues = value; }
        }
        public bool GetControlPoints
        {
            set { getControlPoints = value; }
        }
        public bool SetControlPoints
        {
            get { return setControlPoints; }
            set { setControlPoints = value; }
        }

        protected override void Initialize()
        {
            lastSize = Size;

            spriteBatch = Services.GetService(typeof(SpriteBatch)) as SpriteBatch;
            content = Services.GetService(typeof(ContentManager)) as ContentManager;

            updateIsoValues = false;
            getControlPoints = false;
            setControlPoints = false;
            sizeChanged = false;
            
            // Must exist before getControlPointsData, which clears and fills it.
            controlPointValues = new SortedDictionary<int, TransferControlPoint>();
            getControlPointsData();

            // vorerst immer controlPointsData befüllen
            setCpData();
            
            // interpolateColor in LoadContent writes into this buffer, one entry per pixel of the
            // 256 x 256 texture.
            tfBackgroundColor = new Color[256 * 256];

            // Starts empty, so setDensityPoints does nothing until UpdateIsoValues is set and
            // handled.
            densityIsoValues = new SortedDictionary<float, float>();

            enableTransferFunction = GameProperties.Instance.enableTransferFunction;
            // The density curve is shown only when data is loaded as well as requested.
            drawDensityFunction = GameProperties.Instance.showDensityValue && GameProperties.Instance.engineState.loadData;
        }
        protected override void LoadContent()
        {
            // Reuses a SpriteBatch registered by another control and registers its own only when
            // none exists, so all controls share one instance.
            if (spriteBatch == null)
            {
                spriteBatch = new SpriteBatch(GraphicsDevice);
                Services.AddService<SpriteBatch>(spriteBatch);
            }

            // The ContentManager is shared the same way, rooted at the Content folder.
            if (content == null)
            {
                content = new ContentManager(Services, "Content");
                Services.AddService<ContentManager>(content);
            }

            // Transparent pattern geladen wird für den Background gebraucht
            transparentPattern = content.Load<Texture2D>(@"Texture\transparent_pattern");

            // Erstellt ein Bild, welches die aktuelle Transferfunction darstellt
            tfBackground = new Texture2D(GraphicsDevice, 256, 256, false, SurfaceFormat.Color);
            // Filled before the upload, since SetData copies the whole 65536-entry array.
            interpolateColor();
            tfBackground.SetData(tfBackgroundColor);

            // Textur eines Circles für die Regelpunkte laden
            controlPointTex = content.Load<Texture2D>(@"Texture\circle");

            // effect für die Transferfunction-Control-Points
            effect = new BasicEffect(GraphicsDevice);
            effect.VertexColorEnabled = true;
        }
        protected override void Update()
        {
            System.Console.WriteLine("Transferfunction Update Call");

            // Prüft ob die Berechnung für die Transferfunction aktiviert ist.
            if (!enableTransferFunction)
                return;

            // Update die Darstellung der Dichte Funktion.
            if (updateIsoValues)
            {
                // Density points are built from densityIsoValues, so those must be refreshed
                // first.
                updateIsoValuesData();
                setDensityPoints();
                updateIsoValues = false;
            }

            if (getControlPoints)
            {
                // holt die Control Point Daten aus den GameProperties und fängt auch die Fehler ab, wenn die Listen nicht zueinander passen.
                getControlPointsData();

                // Die Regelpunkte werden aufgrund der geänderten Fenstergröße anders gezeichnet.
                setCpData();

                // setzt die Texture für die Darstellung der Transferfunction.
                interpolateColor();
                // The background texture changes only through these SetData calls. Control point
                // edits therefore show up only after GetControlPoints or SetControlPoints is set.
                tfBackground.SetData(tfBackgroundColor);

                getControlPoints = false;
            }

            // Control Points wurden geändert, werden angepasst. - für den RenderThread
            if (setControlPoints)
            {
                // Die Regelpunkte werden aufgrund der geänderten FensterWerte anders gezeichnet.
                setCpData();

                // setzt die Texture für die Darstellung der Transferfunction.
                interpolateColor();
                tfBackground.SetData(tfBackgroundColor);

                setControlPoints = false;
            }

            // Reaktion auf Größenveränderung
            if (sizeChanged)
            {
                if (!getControlPoints && !setControlPoints)
                {
                    // Die Regelpunkte werden aufgrund der geänderten FensterWerte anders gezeichnet.
                    setCpData();
                }
                if (drawDensityFunction)
                    setDensityPoints();
                sizeChanged = false;
            }
        } 
        protected override void Draw()
        {
            System.Console.WriteLine("Transferfunction Draw Call");

            // Wenn die Funktion der Transferfunction nicht aktiv ist, wird nur das transparent pattern gezeichnet.
            if (!enableTransferFunction)
            {
                GraphicsDevice.Clear(Color.CornflowerBlue);

                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);

                spriteBatch.Draw(transparentPattern, new Rectangle(0, 0, Width, Height), Color.White);

                spriteBatch.End();
            }

            // ansonsten wird die momentane Transferfunction gezeichnet.
            else
            {

                GraphicsDevice.Clear(Color.CornflowerBlue);
                
                effect.World = Matrix.Identity;
                effect.View = Matrix.CreateLookAt(new Vector3(0, 0, 1), Vector3.Zero, Vector3.Up);
                // Top-left origin with y growing downward, matching the pixel coordinates used by
                // the sprite batch, setCpData and setDensityPoints.
                effect.Projection = Matrix.CreateOrthographicOffCenter(0, 
                    GraphicsDevice.Viewport.Width,    // left
                    GraphicsDevice.Viewport.Height,    // bottom
                    0, 1, 1000);

                // im Hintergrund werden das transparent pattern und der interpolierte Farbverlauf gezeichnet
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                
                spriteBatch.Draw(transparentPattern, new Rectangle(0, 0, Width, Height), Color.White);

                // NonPremultiplied blending lets the per-row alpha of tfBackground show the
                // pattern through. The 256 x 256 texture is stretched to the control size.
                spriteBatch.Draw(tfBackground, new Rectangle(0, 0, Width, Height), Color.White);

                spriteBatch.End();

                // wird gezeichnet, wenn das Haekchen für die Anzeige der Dichte gesetzt ist.
                if (drawDensityFunction)
                {
                    GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                    // Applies the matrices set above before the lines are drawn.
                    effect.CurrentTechnique.Passes[0].Apply();

                    GraphicsDevice.DrawUserPrimitives(
                        PrimitiveType.LineStrip,
                        // muss 1kleiner sein, da außonsten ein out of range eintritt. Der Algo zeichnet den letzten Punkt mit, also muss -1
                        densityPoints, 0, densityPoints.Count() - 1
                    );
                }

                GraphicsDevice.RasterizerState = RasterizerState.CullNone;
                effect.CurrentTechnique.Passes[0].Apply();

                GraphicsDevice.DrawUserPrimitives(
                    PrimitiveType.LineStrip,
                    // muss 1kleiner sein, da außonsten ein out of range eintritt. Der Algo zeichnet den letzten Punkt mit, also muss -1
                    controlPoints, 0, controlPoints.Count() - 1
                );
                

                // Regelpunkte über dem Hintergrund zeichnen.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied);
                foreach (KeyValuePair<int, TransferControlPoint> item in controlPointValues)
                {
                    // Berechnung der Control Point Positionen, um diese im Particle Renderer zu 
                    // synchronisieren.
                    float scaleFactorX = (float)(Width - 1) / (float)scaleX;
                    float scaleFactorY = (float)(Height - 1) / (float)scaleY;

                    // Subtracts 4 (half of the 9-pixel texture, truncated) so the sprite is
                    // centered on the vertex that setCpData gives the line.
                    int posX = (int)(item.Value.isoValue * scaleFactorX - (int)((float)cpTexWidth * 0.5f));
                    int posY = (int)(Height - 1 - (item.Value.color.W * 255 * scaleFactorY) - (int)((float)cpTexHeight * 0.5f));

                    Color c = new Color(item.Value.color);

                    spriteBatch.Draw(controlPointTex, new Rectangle(posX, posY, cpTexHeight, cpTexWidth), c);
                }
                spriteBatch.End();

            }
        }

        /// <summary>
        /// Holt die Control Points aus den GameProperties.Instance.
        /// </summary>
        private void getControlPointsData()
        {
            if (GameProperties.Instance.colorControlPoints != null && GameProperties.Instance.colorControlPoints.Count() > 0)
            {
                controlPointValues.Clear();
                for (int i = 0; i < GameProperties.Instance.colorControlPoints.Count(); ++i)
                {
                    int index = GameProperties.Instance.colorControlPoints[i].isoValue;
                    TransferControlPoint temp = GameProperties.Instance.colorControlPoints[i];
                    // TransferControlPoint is a reference type, since its fields are assigned
                    // through list and dictionary indexers further down. So temp is the color list
                    // entry itself, and this alpha is written into that shared object too. The
                    // alpha list must be at least as long as the color list and in the same order.
                    // A repeated isoValue makes Add throw.
                    temp.color.W = GameProperties.Instance.alphaControlPoints[i].color.W;
                    controlPointValues.Add(index, temp);
                }
            }
            else
            {
                // With no color points the dictionary is emptied, so no control point sprites are
                // drawn.
                if (controlPointValues.Count > 0)
                    controlPointValues.Clear();
            }
        }
        private void setCpData()
        {
            // With no points the previous controlPoints array is kept as it is.
            if (controlPointValues == null || controlPointValues.Count == 0)
                return;

            controlPoints = new VertexPositionColor[controlPointValues.Count];

            // Berechnung der Control Point Positionen, um diese im Particle Renderer zu 
            // synchronisieren.
            float scaleFactorX = (float)(Width - 1) / (float)scaleX;
            float scaleFactorY = (float)(Height - 1) / (float)scaleY;

            int index = 0;
            foreach (KeyValuePair<int, TransferControlPoint> item in controlPointValues)
            {
                // needed, because the position is not calculated with full alpha.
                Color c = new Color(item.Value.color);
                c.A = 255;

                // Y is flipped so alpha 1 sits on the top row. Height 151 and alpha 0.5 give y =
                // 150 - 75 = 75.
                controlPoints[index] = new VertexPositionColor(new Vector3(
                    item.Value.isoValue * scaleFactorX,
                    Height - 1 - (item.Value.color.W * 255 * scaleFactorY),
                    0), 
                    c
                );
                ++index;
            }
        }

        /// <summary>
        /// interpolateColoriert die Farben zwischen den simulierten ControlPoints. 
        /// Gleichzeitig wird der Alpha Wert für die Transferfunction berechnet.
        /// </summary>
        private void interpolateColor()
        {
            #region sort control points
            // temporäre Liste für die weitere Berechnung.
            List<TransferControlPoint> controlPoints;

            // Falls die ControlPoints in den GameProperties existieren, dann nimm diese
            // ansonsten lade die Daten aus den Color- und Alpha-Control Points und füge diese in eine Liste.
            if (GameProperties.Instance.colorControlPoints != null && GameProperties.Instance.colorControlPoints.Count > 0)
            {
                // Copies the list before sorting, so the order in GameProperties is left
                // untouched.
                controlPoints = new List<TransferControlPoint>(GameProperties.Instance.colorControlPoints);
            }
            else
            {
                controlPoints = new List<TransferControlPoint>();

                foreach (KeyValuePair<int, TransferControlPoint> item in controlPointValues)
                {
                    controlPoints.Add(item.Value);
                }
            }

            // sortiere die Liste aufsteigend aufgrund der Dichtewerte des Volumes.
            controlPoints.Sort(delegate(TransferControlPoint p1, TransferControlPoint p2)
            {
                return p1.isoValue.CompareTo(p2.isoValue);
            });
            #endregion

            float amount = 0;
            int index;
            // Builds a 256 x 256 image where the column is the iso value 0..255 and the row is the
            // opacity. Every isoValue must lie in 0..255 for its column to stay inside its row.
            for (int i = 0; i <= 255; ++i)
            {
                // Alpha-Wert der aktuellen Zeile.
                byte alpha = (byte)(255 - i);

                #region Zeichen von schwarz bis zum ersten Control Point
                // With no control points this fills all 256 columns with black, and the last loop
                // starts at 256 and does nothing.
                for (index = 0; index < (controlPoints.Count > 0 ? controlPoints[0].isoValue : 256); ++index)
                {
                    tfBackgroundColor[index + 256 * i] = Color.Black;
                    tfBackgroundColor[index + 256 * i].A = alpha;
                }
                #endregion

                #region Zeichnet zwischen zwei Control Points die lineare Interpolation
                for (int j = 0; j < controlPoints.Count - 1; ++j)
                {
                    // Both ends are inclusive, so a shared point's column is written by two
                    // segments. The later write uses amount 0 and gives the same color.
                    for (index = controlPoints[j].isoValue; index <= controlPoints[j + 1].isoValue; ++index)
                    {
                        // Fraction of the way from point j to point j + 1. Between isoValues 10
                        // and 30, index 15 gives 0.25.
                        amount = ((float)index - (float)controlPoints[j].isoValue) / (controlPoints[j + 1].isoValue - controlPoints[j].isoValue);

                        tfBackgroundColor[index + 256 * i] = Color.Lerp(new Color(controlPoints[j].color), new Color(controlPoints[j + 1].color), amount);
                        tfBackgroundColor[index + 256 * i].A = alpha;
                    }
                }
                #endregion

                #region Zeichnet vom letzten Control Point bis 255 schwarz
                for (index = (controlPoints.Count > 0 ? controlPoints[controlPoints.Count - 1].isoValue + 1 : 256); index < 256; ++index)
                {
                    tfBackgroundColor[index + 256 * i] = Color.Black;
                    tfBackgroundColor[index + 256 * i].A = alpha;
                }
                #endregion
            }
        }

        /// <summary>
        /// Holt die Daten die in den GameProperty für die Anzeige der DenistyIsoValues gespeichert sind.
        /// </summary>
        private void updateIsoValuesData()
        {
            if (GameProperties.Instance.distinctDensityValues != null && GameProperties.Instance.distinctDensityValues.Length > 0)
            {
                densityIsoValues.Clear();

                int max = GameProperties.Instance.countDensityValues.Max();
                // Log scale normalized to 0..1 by the largest count. With max 999 the divisor is
                // 3, so a count of 9 maps to 1/3 and a count of 0 maps to 0.
                float amount = (float)Math.Log10(max + 1);
                for (int i = 0; i < GameProperties.Instance.distinctDensityValues.Length; ++i)
                {
                    // countDensityValues must be index-aligned with distinctDensityValues and at
                    // least as long. A repeated density value makes Add throw.
                    densityIsoValues.Add(
                        GameProperties.Instance.distinctDensityValues[i],
                        (float)Math.Log10(GameProperties.Instance.countDensityValues[i] + 1) / amount);
                }
            }
        }
        private void setDensityPoints()
        {
            // Falls keine Daten bisher verfügbar sind beim Programmstart, dann führe auf keinen Fall
            // die folgenden Berechnungen aus.
            if (densityIsoValues == null || densityIsoValues.Count == 0)
                return;

            densityPoints = new VertexPositionColor[densityIsoValues.Count];

            int index = 0;

            // Berechnung der Dichtepunkte Positionen, um diese im Fenster zu synchronisieren.
            float scaleFactorX = (float)(Width - 1) / (float)scaleX;
            float scaleFactorY = (float)(Height - 1) / (float)scaleY;

            foreach (KeyValuePair<float, float> item in densityIsoValues)
            {
                // Density values share the 0..255 x scale of the control points, and the
                // normalized count spans the full height.
                densityPoints[index] = new VertexPositionColor(new Vector3(
                    item.Key * scaleFactorX,
                    Height - 1 - (item.Value * 255 * scaleFactorY),
                    0),
                    Color.Black);

                ++index;
            }
        }

        /// <summary>
        /// Erstellt/Ändert einen Contol Point an die übergebene Position. Falls ein Control Point an der 
        /// übergebenen Position existiert wird dieser geändert
        /// </summary>
        /// <param name="position">Position</param>
        /// <param name="color">Color Value des Control Points</param>
        public void setControlPoint(System.Drawing.Point position, System.Drawing.Color color)
        {
            // Color arrives as 0..255 bytes and is stored as 0..1 floats.
            float r = (float)((float)color.R / 255.0f);
            float g = (float)((float)color.G / 255.0f);
            float b = (float)((float)color.B / 255.0f);
            // This reduces to (Height - 1 - Y) / (Height - 1). With Height 151, Y 75 gives 0.5;
            // the top row gives 1 and the bottom row gives 0.
            float alpha = (float)((float)(Height - 1 - position.Y) / ((float)(Height - 1) / (float)scaleY) / 255.0f);

            int CPKey = getControlPointKey(position);

            // -1 means no existing point is within reach of the click, so a new one is created.
            if (CPKey == -1)
            {
                // Control Point wird neu erstellt.
                float scaleFactor = (float)(Width - 1) / (float)scaleX;
                // This uses the same truncation as getControlPointKey, which returned -1, so this
                // key is not yet in controlPointValues and Add cannot collide. With Width 511 the
                // factor is 2, so X 205 becomes key 102.
                int key = (int)(position.X / scaleFactor);
                GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(r, g, b, key));
                // Both lists gain an entry at the same index, which the index-based pairing in
                // getControlPointsData and removeControlPoint relies on.
                GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(alpha, key));
                TransferControlPoint temp = new TransferControlPoint(r, g, b, key);
                temp.color.W = alpha;
                controlPointValues.Add(key, temp);
            }
            else
            {
                controlPointValues[CPKey].color.X = r;
                controlPointValues[CPKey].color.Y = g;
                controlPointValues[CPKey].color.Z = b;
                controlPointValues[CPKey].color.W = alpha;

                // update hintergrund: color & alpha
                for (int i = 0; i < GameProperties.Instance.colorControlPoints.Count(); ++i)
                {
                    // Only the first index at which both lists hold this isoValue is updated.
                    if (GameProperties.Instance.colorControlPoints[i].isoValue == CPKey && GameProperties.Instance.alphaControlPoints[i].isoValue == CPKey )
                    {
                        GameProperties.Instance.colorControlPoints[i].color.X = r;
                        GameProperties.Instance.colorControlPoints[i].color.Y = g;
                        GameProperties.Instance.colorControlPoints[i].color.Z = b;

                        GameProperties.Instance.alphaControlPoints[i].color.W = alpha;

                        // Setting i to Count ends the loop after the first match.
                        i = GameProperties.Instance.colorControlPoints.Count();
                    }
                }
            }
        }
        public bool changeControlPoint(System.Drawing.Point oldPosition, System.Drawing.Point newPosition)
        {
            // alter ControlPoint
            int oldPositionKey = getControlPointKey(oldPosition);

            if (oldPositionKey != -1)
            {
                // From here on oldPosition.X holds the matched key, not a pixel coordinate.
                oldPosition.X = oldPositionKey;

                // neue position des ControlPoints
                float scaleFactorX = (float)(Width - 1) / (float)scaleX;
                float scaleFactorY = (float)(Height - 1) / (float)scaleY;

                int x = (int)(newPosition.X / scaleFactorX);
                // Y is 1 at the top row and 0 at the bottom once divided below. Positions outside
                // the control give values outside 0..1, and x can likewise leave 0..255.
                float y = (float)((Height - 1 - newPosition.Y) / scaleFactorY);

                // normierung auf zwischen 0 - 1
                y /= 255.0f;

                if (x == oldPosition.X)
                {
                    // neuer ControlPoint ist im alten, also muss dieser nicht verschoben werden.
                    controlPointValues[x].color.W = y;
                }
                else
                {
                    TransferControlPoint temp = controlPointValues[oldPosition.X];
                    temp.isoValue = x;
                    temp.color.W = y;

                    controlPointValues.Remove(oldPosition.X);
                    // A point already at the target key is replaced, so dragging onto another
                    // point merges the two into one.
                    if (controlPointValues.ContainsKey(x))
                        controlPointValues[x] = temp;
                    else
                        controlPointValues.Add(x, temp);
                }

                // Rebuilds both GameProperties lists from the dictionary so they stay paired and
                // sorted by isoValue.
                changeControlPoints();

                return true;
            }

            return false;
        }
        public bool removeControlPoint(System.Drawing.Point cpPosition)
        {
            int key = getControlPointKey(cpPosition);

            if (key != -1)
            {
                if (controlPointValues.Remove(key))
                {
                    // remove in GameProperties
                    for (int i = 0; i < GameProperties.Instance.colorControlPoints.Count(); ++i)
                    {
                        if (GameProperties.Instance.colorControlPoints[i].isoValue == key && GameProperties.Instance.alphaControlPoints[i].isoValue == key)
                        {
                            GameProperties.Instance.colorControlPoints.RemoveAt(i);
                            // Removes the same index from both lists so they stay paired.
                            GameProperties.Instance.alphaControlPoints.RemoveAt(i);
                            break;
                        }
                    }

                    return true;
                }
            }

            return false;
        }
        /// <summary>
        /// Updated die GameProperties mit den neuen geänderten Werten.
        /// </summary>
        private void changeControlPoints()
        {
            // Clearing and refilling keeps the color and alpha lists the same length and
            // index-aligned, in ascending key order.
            GameProperties.Instance.colorControlPoints.Clear();
            GameProperties.Instance.alphaControlPoints.Clear();

            foreach (KeyValuePair<int, TransferControlPoint> item in controlPointValues)
            {
                // Color Control Point
                GameProperties.Instance.colorControlPoints.Add(new TransferControlPoint(
                    item.Value.color.X, item.Value.color.Y, item.Value.color.Z, item.Value.isoValue));

                // Aplha Control Point
                GameProperties.Instance.alphaControlPoints.Add(new TransferControlPoint(
                    item.Value.color.W, item.Value.isoValue));
            }
        }

        private int getControlPointKey(System.Drawing.Point mousePos)
        {
            // normiert;
            float scaleFactorX = (float)(Width - 1) / (float)scaleX;
            float scaleFactorY = (float)(Height - 1) / (float)scaleY;

            // Converts pixels to the 0..255 iso scale by truncation, the same way new points are
            // keyed.
            mousePos.X = (int)(mousePos.X / scaleFactorX);
            mousePos.Y = (int)((Height - 1 - mousePos.Y) / scaleFactorY);

            // An exact key match wins over the tolerance search below.
            if (controlPointValues.ContainsKey(mousePos.X))
                return mousePos.X;
            else
            {
                foreach (int key in controlPointValues.Keys)
                {
                    // The tolerance is cpTexWidth / 2 = 4 in iso units, not pixels. Keys are
                    // tested in ascending order, so of two points within reach the lower one wins.
                    // Key 100 is hit by logical X 96 to 104.
                    if (mousePos.X >= key - (int)(cpTexWidth / 2) && mousePos.X <= key + (int)(cpTexWidth / 2))
                    {
                        return key;
                    }
                }

                return -1;
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            if (Size != lastSize)
            {
                lastSize = Size;
                // Only flags the resize. Vertex positions are rebuilt in Update, and only while
                // the transfer function is enabled, so the flag stays set until then.
                sizeChanged = true;
            }

            base.OnSizeChanged(e);
        }
    }
}
