/*
 * Draws the corpse-energy gauge on a pawn's command bar: a titled panel, a bar filled by energy
 * over the stage cap, and a number readout. It holds the gene it was made for, reads the gene's
 * fields on every draw, accepts no input, and hides when more than one object is selected.
 */
using RimWorld;
using UnityEngine;
using Verse;

namespace ZALVEVIK
{
    public class GeneGizmo_CorpseEnergy : Gizmo
    {
        private Gene_CorpseEnergy gene;

        public GeneGizmo_CorpseEnergy(Gene_CorpseEnergy gene)
        {
            this.gene = gene;
            // A low order sorts this gizmo ahead of the others.
            this.Order = -100f; // 왼쪽에 배치 조정
        }

        public override float GetWidth(float maxWidth)
        {
            return 140f;
        }

        public override GizmoResult GizmoOnGUI(Vector2 topLeft, float maxWidth, GizmoRenderParms grp)
        {
            Rect rect = new Rect(topLeft.x, topLeft.y, GetWidth(maxWidth), 75f);
            Widgets.DrawWindowBackground(rect);

            Widgets.Label(new Rect(rect.x + 6f, rect.y + 4f, rect.width, 24f), "시체 정수");

            // For example, 150 energy at stage 2 fills 0.75. The colour moves from dark red when
            // empty toward brighter red when full.
            float fill = gene.energy / (Gene_CorpseEnergy.MAX_ENERGY_RANK * gene.stage);
            Color barColor = Color.Lerp(new Color(0.3f, 0.1f, 0.1f), new Color(0.7f, 0.2f, 0.2f), fill);

            // GUI colour is global, so it is restored after the bar to keep later widgets from
            // being tinted.
            Color prevColor = GUI.color;
            GUI.color = barColor;
            Widgets.FillableBar(new Rect(rect.x + 6f, rect.y + 30f, rect.width - 12f, 18f), fill);
            GUI.color = prevColor;

            Widgets.Label(new Rect(rect.x + 6f, rect.y + 50f, rect.width, 20f), $"{gene.energy:0} / {Gene_CorpseEnergy.MAX_ENERGY_RANK * gene.stage}");

            return new GizmoResult(GizmoState.Clear);
        }

        public override bool Visible
        {
            get
            {
                // With several things selected there would be no single gene to show, so the gauge
                // is hidden.
                if (Find.Selector.SelectedObjects.Count > 1)
                {
                    return false;
                }
                return true;
            }
        }
    }
}
