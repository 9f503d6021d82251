using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace FTM.Research
{
	partial class MergeFactControl
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MergeFactControl));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.label3 = new System.Windows.Forms.Label();
            this.lblSourceFactText = new System.Windows.Forms.Label();
            this.lblSourceFactStuff = new System.Windows.Forms.Label();
            this.lblLine2 = new System.Windows.Forms.Label();
            this.flowLayoutPanel3 = new System.Windows.Forms.FlowLayoutPanel();
            this.rbPreferred = new System.Windows.Forms.RadioButton();
            this.rbAlternate = new System.Windows.Forms.RadioButton();
            this.rbSouceOnly = new System.Windows.Forms.RadioButton();
            this.rbDoNothing = new System.Windows.Forms.RadioButton();
            this.flowLayoutPanel2 = new System.Windows.Forms.FlowLayoutPanel();
            this.lblFactName = new System.Windows.Forms.Label();
            this.lblHostFactStuff = new System.Windows.Forms.Label();
            this.lblHostFactText = new System.Windows.Forms.Label();
            this.lblLine1 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.tbAltResult = new System.Windows.Forms.TextBox();
            this.tbPrefResult = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblPreferred = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.flowLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.flowLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel3, 2, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.Resize += new System.EventHandler(this.tableLayoutPanel1_Resize);
            // 
            // flowLayoutPanel1
            // 
            resources.ApplyResources(this.flowLayoutPanel1, "flowLayoutPanel1");
            this.flowLayoutPanel1.BackColor = System.Drawing.SystemColors.Control;
            this.flowLayoutPanel1.Controls.Add(this.label3);
            this.flowLayoutPanel1.Controls.Add(this.lblSourceFactText);
            this.flowLayoutPanel1.Controls.Add(this.lblSourceFactStuff);
            this.flowLayoutPanel1.Controls.Add(this.lblLine2);
            this.flowLayoutPanel1.Controls.Add(this.flowLayoutPanel3);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // lblSourceFactText
            // 
            resources.ApplyResources(this.lblSourceFactText, "lblSourceFactText");
            this.lblSourceFactText.AutoEllipsis = true;
            this.lblSourceFactText.Name = "lblSourceFactText";
            // 
            // lblSourceFactStuff
            // 
            resources.ApplyResources(this.lblSourceFactStuff, "lblSourceFactStuff");
            this.lblSourceFactStuff.AutoEllipsis = true;
            this.lblSourceFactStuff.Name = "lblSourceFactStuff";
            // 
            // lblLine2
            // 
            resources.ApplyResources(this.lblLine2, "lblLine2");
            this.lblLine2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLine2.Name = "lblLine2";
            // 
            // flowLayoutPanel3
            // 
            resources.ApplyResources(this.flowLayoutPanel3, "flowLayoutPanel3");
            this.flowLayoutPanel3.Controls.Add(this.rbPreferred);
            this.flowLayoutPanel3.Controls.Add(this.rbAlternate);
            this.flowLayoutPanel3.Controls.Add(this.rbSouceOnly);
            this.flowLayoutPanel3.Controls.Add(this.rbDoNothing);
            this.flowLayoutPanel3.Name = "flowLayoutPanel3";
            // 
            // rbPreferred
            // 
            resources.ApplyResources(this.rbPreferred, "rbPreferred");
            this.rbPreferred.Name = "rbPreferred";
            this.rbPreferred.TabStop = true;
            this.rbPreferred.UseVisualStyleBackColor = true;
            this.rbPreferred.CheckedChanged += new System.EventHandler(this.rbPreferred_CheckedChanged);
            // 
            // rbAlternate
            // 
            resources.ApplyResources(this.rbAlternate, "rbAlternate");
            this.rbAlternate.Name = "rbAlternate";
            this.rbAlternate.TabStop = true;
            this.rbAlternate.UseVisualStyleBackColor = true;
            this.rbAlternate.CheckedChanged += new System.EventHandler(this.rbAlternate_CheckedChanged);
            // 
            // rbSouceOnly
            // 
            resources.ApplyResources(this.rbSouceOnly, "rbSouceOnly");
            this.rbSouceOnly.Name = "rbSouceOnly";
            this.rbSouceOnly.TabStop = true;
            this.rbSouceOnly.UseVisualStyleBackColor = true;
            this.rbSouceOnly.CheckedChanged += new System.EventHandler(this.rbSouceOnly_CheckedChanged);
            // 
            // rbDoNothing
            // 
            resources.ApplyResources(this.rbDoNothing, "rbDoNothing");
            this.rbDoNothing.Name = "rbDoNothing";
            this.rbDoNothing.TabStop = true;
            this.rbDoNothing.UseVisualStyleBackColor = true;
            this.rbDoNothing.CheckedChanged += new System.EventHandler(this.rbDoNothing_CheckedChanged);
            // 
            // flowLayoutPanel2
            // 
            resources.ApplyResources(this.flowLayoutPanel2, "flowLayoutPanel2");
            this.flowLayoutPanel2.BackColor = System.Drawing.SystemColors.ControlLight;
            this.flowLayoutPanel2.Controls.Add(this.lblFactName);
            this.flowLayoutPanel2.Controls.Add(this.lblHostFactStuff);
            this.flowLayoutPanel2.Controls.Add(this.lblHostFactText);
            this.flowLayoutPanel2.Controls.Add(this.lblLine1);
            this.flowLayoutPanel2.Name = "flowLayoutPanel2";
            // 
            // lblFactName
            // 
            resources.ApplyResources(this.lblFactName, "lblFactName");
            this.lblFactName.AutoEllipsis = true;
            this.lblFactName.Name = "lblFactName";
            // 
            // lblHostFactStuff
            // 
            resources.ApplyResources(this.lblHostFactStuff, "lblHostFactStuff");
            this.lblHostFactStuff.AutoEllipsis = true;
            this.lblHostFactStuff.Name = "lblHostFactStuff";
            // 
            // lblHostFactText
            // 
            resources.ApplyResources(this.lblHostFactText, "lblHostFactText");
            this.lblHostFactText.AutoEllipsis = true;
            this.lblHostFactText.Name = "lblHostFactText";
            // 
            // lblLine1
            // 
            resources.ApplyResources(this.lblLine1, "lblLine1");
            this.lblLine1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.lblLine1.Name = "lblLine1";
            // 
            // panel3
            // 
            resources.ApplyResources(this.panel3, "panel3");
            this.panel3.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.panel3.Controls.Add(this.tbAltResult);
            this.panel3.Controls.Add(this.tbPrefResult);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.lblPreferred);
            this.panel3.Name = "panel3";
            // 
            // tbAltResult
            // 
            resources.ApplyResources(this.tbAltResult, "tbAltResult");
            this.tbAltResult.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tbAltResult.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbAltResult.Name = "tbAltResult";
            // 
            // tbPrefResult
            // 
            resources.ApplyResources(this.tbPrefResult, "tbPrefResult");
            this.tbPrefResult.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.tbPrefResult.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tbPrefResult.Name = "tbPrefResult";
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // lblPreferred
            // 
            resources.ApplyResources(this.lblPreferred, "lblPreferred");
            this.lblPreferred.Name = "lblPreferred";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label2.Name = "label2";
            // 
            // MergeFactControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "MergeFactControl";
            this.tableLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.flowLayoutPanel1.PerformLayout();
            this.flowLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel3.PerformLayout();
            this.flowLayoutPanel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.ResumeLayout(false);

		}

		#endregion

		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private System.Windows.Forms.Label lblHostFactStuff;
		private System.Windows.Forms.Label lblHostFactText;
		private System.Windows.Forms.Label lblFactName;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label lblLine1;
		private System.Windows.Forms.RadioButton rbDoNothing;
		private System.Windows.Forms.RadioButton rbSouceOnly;
		private System.Windows.Forms.RadioButton rbAlternate;
		private System.Windows.Forms.RadioButton rbPreferred;
		private System.Windows.Forms.Label lblLine2;
		private System.Windows.Forms.Label lblSourceFactStuff;
		private System.Windows.Forms.Label lblSourceFactText;
		private System.Windows.Forms.Label lblPreferred;
		private System.Windows.Forms.TextBox tbPrefResult;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox tbAltResult;
		private System.Windows.Forms.Label label2;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel1;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.FlowLayoutPanel flowLayoutPanel3;
	}
}
