/*
 * Keeps the app's shared text and state in one static class. It holds short user-facing error and
 * warning messages, two sets of hour, minute and AM/PM fields, the base addresses for the web API
 * and for image resources, and several long HTML documents: the terms of use in two halves, a
 * privacy policy, a health-privacy notice and two layouts of one citation list. Every field is
 * public, static and writable, so each reader sees the last value any code assigned, and nothing
 * resets them while the process runs. The only method picks a citation layout by checking the
 * running platform when it is called. Two of the documents end mid-sentence and are completed by a
 * separate contact-link string.
 */
using Microsoft.Maui.Devices;

namespace ElnoLin
{
	/// <summary>
	/// As a static class it can't be instantiated or inherited. All its state lives in static
	/// fields that are set up once per process, before their first use. None of the fields is const
	/// or readonly, so the class works as shared mutable storage and not only as a set of
	/// constants. For example, a page that assigns TimeHr changes what every other reader of TimeHr
	/// sees afterwards. The initializers are plain literals with no side effects, so the exact
	/// moment the runtime runs them makes no difference to their values.
	/// </summary>
	public static class GlobalVariables
	{
		/// <summary>
		/// Returns one of the two citation documents declared at the end of the class. The chosen
		/// field is read when the call is made, not captured earlier, so a reassigned field is
		/// returned with its new text. The check is a single equality test against
		/// DevicePlatform.Android, and there is no separate iOS test. On an Android device the
		/// result is ReferencesHtmlAndroid. On iOS, MacCatalyst, Windows or a platform MAUI reports
		/// as Unknown, the result is ReferencesHtmlIos. Reading fields declared further down is
		/// fine here, because all static fields are initialized before this read completes.
		/// </summary>
		public static string GetReferenceString()
		{
			// DeviceInfo.Platform returns a DevicePlatform value, and == compares it by value with
			// the Android constant. Only a device that MAUI reports as Android takes this branch.
			if (DeviceInfo.Platform == DevicePlatform.Android)
			{
				// Android gets the variant with inline styling: a 16px heading, 12px paragraphs,
				// gray links and explicit breaks between entries. Returning it only in this branch
				// keeps those fixed sizes off every other platform.
				return ReferencesHtmlAndroid;
			}
			// Every platform that is not Android falls through to here, not just iOS. The returned
			// variant has no inline sizes, colors or breaks, so its layout comes from the default
			// styles of the view that renders it. A newly added target platform would also get
			// this unstyled version, because the test above singles out only Android.
			return ReferencesHtmlIos;
		}

		/// <summary>
		/// Holds the app name as plain text, spelled the same as the namespace. It is a writable
		/// static field, not a const, so its value is read at run time. Any code that shows it or
		/// compares against it sees a later reassignment, and other assemblies don't bake in a copy
		/// at compile time.
		/// </summary>
		public static string ElnoLin = "ElnoLin";
		/// <summary>
		/// Generic failure text. It says nothing about the cause and only asks the user to try
		/// again, so it gives no detail to tell one failure from another. Editing it changes the
		/// wording wherever this field is shown, because every reader gets the same shared string.
		/// </summary>
		public static string ErrorMsg = "Something went wrong. Please try again.";
		/// <summary>
		/// Message for a missing network connection. It states the condition only and, unlike
		/// ErrorMsg, doesn't ask for a retry.
		/// </summary>
		public static string InternetErrorMsg = "No network connection detected.";
		/// <summary>
		/// Text for when no patient record exists. It both states the problem and tells the user to
		/// add a new patient, so it only reads correctly where adding a patient is possible.
		/// </summary>
		public static string NoPatientErrorMsg = "No Patient found. Please add a new patient.";
		/// <summary>
		/// Unlike the two messages below, this one blocks both doses and reactions together. It
		/// names verification by an allergist as the missing condition and lists emergency plan,
		/// practice and protocol. The other two name configuration of emergency plan, protocol and
		/// starting dose instead, so the three messages describe different preconditions and are
		/// not interchangeable.
		/// </summary>
		public static string errorVerifiedPatient = "You cannot begin logging doses/reactions within the app until your emergency plan, practice, and protocol have been verified by your allergist.";
		/// <summary>
		/// Dose-only refusal. Its wording matches errorReactionVerifiedPatient except for "any
		/// doses" versus "any reaction", so changing the listed preconditions in one normally calls
		/// for the same edit in the other to keep them consistent.
		/// </summary>
		public static string errorDoseVerifiedPatient = "You cannot log any doses within the app until your emergency plan, protocol and starting dose have been configured.";
		/// <summary>
		/// Reaction-only counterpart of errorDoseVerifiedPatient, with the same three
		/// preconditions: emergency plan, protocol and starting dose. The phrase "any reaction" is
		/// singular, while the dose message uses the plural "any doses".
		/// </summary>
		public static string errorReactionVerifiedPatient = "You cannot log any reaction within the app until your emergency plan, protocol and starting dose have been configured.";
		/// <summary>
		/// Worded as a yes/no question, not a refusal, so it fits a confirmation prompt whose
		/// answer decides whether to go on. The six-hour span appears here only as literal words.
		/// If the interval it describes ever changes, this text has to be edited separately to stay
		/// accurate.
		/// </summary>
		public static string sameDoseWithInSixHours = "You have logged a dose from this protocol within the last 6 hours. Are you sure you wish to proceed?";
		/// <summary>
		/// Sends the user to the "Protocols" section by its quoted name. The single quotes are
		/// literal characters in the message, not C# delimiters. Renaming that section in the
		/// interface would leave this text naming a label that no longer exists.
		/// </summary>
		public static string errorConfirmedByPatient = "Please go to 'Protocols', review the details of your protocol assignment, and confirm that everything looks correct. You will then be able to log doses within the app.";

		/// <summary>
		/// Starts at zero. Nothing in this class reads or changes it, so its meaning and valid
		/// range come entirely from the code that assigns it. As a static int it is shared by every
		/// page and keeps its last value until the process ends.
		/// </summary>
		public static int Time = 0;
		/// <summary>
		/// Hour part of the first time value, stored as text, not as a number. The default is the
		/// two-digit string "00", so code that parses or compares it must allow a leading zero. For
		/// example, int.Parse("00") gives 0, but "00" and "0" are different strings in a plain
		/// comparison.
		/// </summary>
		public static string TimeHr = "00";
		/// <summary>
		/// Minute part of the first time value, also two-digit text that defaults to "00". Hour,
		/// minute and AM/PM sit in three separate fields with no link between them. A writer that
		/// updates only one of them leaves the other two holding whatever was stored before.
		/// </summary>
		public static string TimeMin = "00";
		/// <summary>
		/// AM/PM marker for the first time value, defaulting to "AM". Joined with a colon and a
		/// space, the three default fields read "00:00 AM". The marker is free text, so nothing
		/// here limits it to "AM" or "PM"; any such limit has to come from the code that writes it.
		/// </summary>
		public static string TimeApm = "AM";

		/// <summary>
		/// Hour part of a second, independent time value, with the same "00" default and text
		/// format as TimeHr. Writing the first set never touches this one, so two times can be held
		/// at once, and each set has to be reset separately.
		/// </summary>
		public static string TimeHr2 = "00";
		/// <summary>
		/// Minute part of the second time value. It defaults to "00" and changes only when assigned
		/// directly.
		/// </summary>
		public static string TimeMin2 = "00";
		/// <summary>
		/// AM/PM marker of the second time value, defaulting to "AM". Like the first set, it is
		/// plain text and nothing here checks it.
		/// </summary>
		public static string TimeApm2 = "AM";

		/// <summary>
		/// Base address of the web API. It ends with a slash, so an endpoint name added by plain
		/// concatenation should not start with one, or the result contains a double slash. With
		/// System.Uri, a relative part without a leading slash keeps the path segments already in
		/// this base, while one that starts with a slash replaces that whole path. Because the
		/// field is writable, assigning a new value redirects every request built from it
		/// afterwards.
		/// </summary>
		public static string basicURL = "https://api.oit-tracker.example/dev/api/v1/";
		/// <summary>
		/// Base address for image resources. Unlike the API address it has no trailing slash and no
		/// path. A relative image path joined by concatenation therefore needs its own leading
		/// slash: adding "/a.png" puts the file name after the host, while "a.png" would run
		/// straight into the host name.
		/// </summary>
		public static string imgBasicURL = "https://resources.oit-tracker.example";

		/// <summary>
		/// Short excerpt of the opening of the terms, for a preview. It is already HTML-escaped
		/// (&amp;quot; for each quote mark), so it must be rendered as HTML or the entities show up
		/// literally. It stops mid-sentence with a trailing space. It is a separate literal, not
		/// derived from TermsHtml1, so editing the full terms leaves this excerpt unchanged.
		/// </summary>
		public static string TermsHtmlSummary = "These Terms of Use constitute a legally binding agreement made between you, whether personally or on behalf of an entity (&quot;you&quot;) ";

		/// <summary>
		/// First half of the terms of use, as an HTML fragment without html or body elements. In
		/// this verbatim string each doubled quote ("") becomes one quote character, backslashes
		/// are literal, and the source line breaks become part of the text with whatever line
		/// endings the file is saved with. HTML treats those breaks as whitespace. Curly quotes and
		/// apostrophes are stored as non-ASCII characters, so the text must pass through a
		/// Unicode-preserving path to display correctly. The document continues in TermsHtml2,
		/// which opens with the next section heading.
		/// </summary>
		public static string TermsHtml1 = @"<h1><u>STANDARD TERMS OF USE</u></h1><p>
These Standard Terms of Use (""Terms of Use"") constitute a legally binding agreement made between you, whether personally or on behalf of an entity (“you”) and Bluefield Ventures Inc.’s ElnoLin App (""Company"", “we”, “us”, or “our”), concerning your access to and use of the Company’s website as well as any other media form, media channel, mobile website or mobile application related, linked, or otherwise connected thereto (collectively, the “Site”). This Standard Terms of Use will apply unless a separate Terms of Use agreement has been signed by both you and Company, in which case it will supersede this Standard Terms of Use.</p><p>

<br></p>
<p>
    You agree that by accessing the Site, you have read, understood, and agree to be bound by all of these Terms of Use. IF YOU DO NOT AGREE WITH ALL OF THESE TERMS OF USE, THEN YOU ARE EXPRESSLY PROHIBITED FROM USING THE SITE AND YOU MUST DISCONTINUE USE IMMEDIATELY.
</p>
<p>

<br></p>
<p>Supplemental terms and conditions or documents that may be posted on the Site from time to time are hereby expressly incorporated herein by reference. We reserve the right, in our sole discretion, to make changes or modifications to these Terms of Use at any time and for any reason. We will alert you about any changes by updating the &quot;Last updated&quot; date of these Terms of Use, and you waive any right to receive specific notice of each such change. It is your responsibility to periodically review these Terms of Use to stay informed of updates. You will be subject to, and will be deemed to have been made aware of and to have accepted, the changes in any revised Terms of Use by your continued use of the Site after the date such revised Terms of Use are posted.</p><p>

<br></p><p>The information provided on the Site is not intended for distribution to or use by any person or entity in any jurisdiction or country where such distribution or use would be contrary to law or regulation or which would subject us to any registration requirement within such jurisdiction or country. Accordingly, those persons who choose to access the Site from other locations do so on their own initiative and are solely responsible for compliance with local laws, if and to the extent local laws are applicable.</p><p>

<br></p><p>The opinions, advice, suggestions, and information (&quot;Content&quot;) contained on the Site are for informational purposes only and are not a substitute for professional advice from or consultation with a medical or health professional, or expert in allergy and immunology. You use the Site, the Content, the emails and publications at your own discretion and risk. We are not liable or responsible for any loss, injury, or damage arising from any Content found on the Site, emails, or in the publications. Always seek the advice of your doctor or health care provider with any questions you may have regarding a medical condition. You are responsible for supervising your health care and for evaluating the appropriateness of the Content on the Site for you or your family members.</p>

<p><br></p>

<h1><u>HIPAA COMPLIANCE</u></h1>
<p>The Site is intended for users who are at least 13 years of age. All users who are minors in the jurisdiction in which they reside (generally under the age of 18) must have the permission of, and be directly supervised by, their parent or guardian to use the Site. If you are a minor, you must have your parent or guardian read and agree to these Terms of Use prior to you using the Site.</p>
<p><br></p>
<h1><u>INTELLECTUAL PROPERTY RIGHTS</u></h1>
<p>Unless otherwise indicated, the Site is our proprietary property and all source code, databases, functionality, software, website designs, audio, video, text, photographs, and graphics on the Site (collectively, the &quot;Content&quot;) and the trademarks, service marks, and logos contained therein (the &quot;Marks&quot;) are owned or controlled by us or licensed to us, and are protected by copyright and trademark laws and various other intellectual property rights and unfair competition laws of the United States, international copyright laws, and international conventions. The Content and the Marks are provided on the Site &quot;AS IS&quot; for your information and personal use only. Except as expressly provided in these Terms of Use, no part of the Site and no Content or Marks may be copied, reproduced, aggregated, republished, uploaded, posted, publicly displayed, encoded, translated, transmitted, distributed, sold, licensed, or otherwise exploited for any commercial purpose whatsoever, without our express prior written permission.</p>
<p><br></p>
<p>Provided that you are eligible to use the Site, you are granted a limited license to access and use the Site and to download or print a copy of any portion of the Content to which you have properly gained access solely for your personal, non-commercial use. We reserve all rights not expressly granted to you in and to the Site, the Content, and the Marks.</p>
<p><br></p>
<h1><u>USER REPRESENTATIONS</u></h1>
<p>By using the Site, you represent and warrant that: (1) all registration information you submit will be true, accurate, current, and complete; (2) you will maintain the accuracy of such information and promptly update such registration information as necessary; (3) you have the legal capacity and you agree to comply with these Terms of Use; (4) you are not under the age of 13; (5) you are not a minor in the jurisdiction in which you reside, or if a minor, you have received parental permission to use the Site; (6) you will not access the Site through automated or non-human means, whether through a bot, script or otherwise; (7) you will not use the Site for any illegal or unauthorized purpose; and (8) your use of the Site will not violate any applicable law or regulation.</p>
<p><br></p>
<p>If you provide any information that is untrue, inaccurate, not current, or incomplete, we have the right to suspend or terminate your account and refuse any and all current or future use of the Site (or any portion thereof).</p>
<p><br></p>
<h1><u>USER REGISTRATION</u></h1>
<p>You may be required to register with the Site. You agree to keep your password confidential and will be responsible for all use of your account and password. We reserve the right to reject your registration if we determine, in our sole discretion, that your email address is inappropriate, obscene, or otherwise objectionable.</p>
<p><br></p>
<h1><u>FEES AND PAYMENT</u></h1>
<p>We accept the following forms of payment:</p>
<ul>
   <li>Visa</li>
   <li>Mastercard</li>
   <li>American Express</li>
   <li>Discover</li>
</ul>
<p>You may be required to purchase or pay a fee to access some of our services. You agree to provide current, complete, and accurate purchase and account information for all purchases made via the Site. You further agree to promptly update account and payment information, including email address, payment method, and payment card expiration date, so that we can complete your transactions and contact you as needed. We bill you through an online billing account for purchases made via the Site. Sales tax will be added to the price of purchases as deemed required by us. We may change prices at any time. All payments shall be in U.S. dollars.</p>
<p><br></p>
<p>You agree to pay all charges or fees at the prices then in effect for your purchases, and you authorize us to charge your chosen payment provider for any such amounts upon making your purchase. If your purchase is subject to recurring charges, then you consent to our charging your payment method on a recurring basis without requiring your prior approval for each recurring charge, until you notify us of your cancellation.</p>
<p><br></p>
<p>We reserve the right to correct any errors or mistakes in pricing, even if we have already requested or received payment. We also reserve the right to refuse any order placed through the Site.</p>
<p><br></p>
";

		/// <summary>
		/// Second half of the terms, running from the cancellation section to the site-management
		/// section. It has no title of its own and begins at a section heading, so shown alone it
		/// starts mid-document. It is also a verbatim string, but its quote marks are written as
		/// &amp;quot; entities or as plain curly characters, so it needs no doubled quotes. If
		/// content is moved between the two halves, the opening and closing tags must still pair up
		/// on each side of the split.
		/// </summary>
		public static string TermsHtml2 = @"<h1><u>CANCELLATION</u></h1><p>All purchases are non-refundable. You can cancel your subscription at any time by contacting us using the contact information provided below. Your cancellation will take effect at the end of the current paid term. If you are unsatisfied with our services, please email us at contact@oit-tracker.example.</p>

<p><br></p><p><h1><u>SOFTWARE</u></h1></p>
<p>We may include software for use in connection with our services. If such software is accompanied by an end user license agreement (&quot;EULA&quot;), the terms of the EULA will govern your use of the software. If such software is not accompanied by a EULA, then we grant to you a non-exclusive, revocable, personal, and non-transferable license to use such software solely in connection with our services and in accordance with these Terms of Use. Any software and any related documentation are provided &quot;as is&quot; without warranty of any kind, either express or implied, including, without limitation, the implied warranties of merchantability, fitness for a particular purpose, or non-infringement. You accept any and all risk arising out of use or performance of any software. You may not reproduce or redistribute any software except in accordance with the EULA or these Terms of Use.</p><p><br></p><p>

<h1><u>PROHIBITED ACTIVITIES</u></h1></p>
<p>You may not access or use the Site for any purpose other than that for which we make the Site available. The Site may not be used in connection with any commercial endeavors except those that are specifically endorsed or approved by us.</p><p><br></p>
<p><h1><u>USER GENERATED CONTRIBUTIONS</u></h1></p>
<p>The Site does not offer users to submit or post content. We may provide you with the opportunity to create, submit, post, display, transmit, perform, publish, distribute, or broadcast content and materials to us or on the Site, including but not limited to text, writings, video, audio, photographs, graphics, comments, suggestions, or personal information or other material (collectively, &quot;Contributions&quot;). Contributions may be viewable by other users of the Site and through third-party websites. As such, any Contributions you transmit may be treated in accordance with the Site Privacy Policy. When you create or make available any Contributions, you thereby represent and warrant that:</p>

<ol><li>The creation, distribution, transmission, public display, or performance, and the accessing, downloading, or copying of your Contributions do not and will not infringe the proprietary rights, including but not limited to the copyright, patent, trademark, trade secret, or moral rights of any third party.</li>
<li>You are the creator and owner of or have the necessary licenses, rights, consents, releases, and permissions to use and to authorize us, the Site, and other users of the Site to use your Contributions in any manner contemplated by the Site and these Terms of Use.</li>
<li>You have the written consent, release, and/or permission of each and every identifiable individual person in your Contributions to use the name or likeness of each and every such identifiable individual person to enable inclusion and use of your Contributions in any manner contemplated by the Site and these Terms of Use.</li>
<li>Your Contributions are not false, inaccurate, or misleading.</li>
<li>Your Contributions are not unsolicited or unauthorized advertising, promotional materials, pyramid schemes, chain letters, spam, mass mailings, or other forms of solicitation.</li>
<li>Your Contributions are not obscene, lewd, lascivious, filthy, violent, harassing, libelous, slanderous, or otherwise objectionable (as determined by us).</li>
<li>Your Contributions do not ridicule, mock, disparage, intimidate, or abuse anyone.</li>
<li>Your Contributions do not advocate the violent overthrow of any government or incite, encourage, or threaten physical harm against another.</li>
<li>Your Contributions do not violate any applicable law, regulation, or rule.</li>
<li>Your Contributions do not violate the privacy or publicity rights of any third party.</li>
<li>Your Contributions do not contain any material that solicits personal information from anyone under the age of 18 or exploits people under the age of 18 in a sexual or violent manner.</li>
<li>Your Contributions do not violate any applicable law concerning child pornography, or otherwise intended to protect the health or well-being of minors.</li>
<li>Your Contributions do not include any offensive comments that are connected to race, national origin, gender, sexual preference, or physical handicap.</li>
<li>Your Contributions do not otherwise violate, or link to material that violates, any provision of these Terms of Use, or any applicable law or regulation.</li></ol>
<p><br></p><p>Any use of the Site in violation of the foregoing violates these Terms of Use and may result in, among other things, termination, or suspension of your rights to use the Site.</p><p><br></p>
<h1><u>CONTRIBUTION LICENSE</u></h1>
<p>You and the Site agree that we may access, store, process, and use any information and personal data that you provide following the terms of the Privacy Policy and your choices (including settings).</p>
<p><br></p>
<p>By submitting suggestions or other feedback regarding the Site, you agree that we can use and share such feedback for any purpose without compensation to you.</p>
<p><br></p>
<p>We do not assert any ownership over your Contributions. You retain full ownership of all of your Contributions and any intellectual property rights or other proprietary rights associated with your Contributions. We are not liable for any statements or representations in your Contributions provided by you in any area on the Site. You are solely responsible for your Contributions to the Site and you expressly agree to exonerate us from any and all responsibility and to refrain from any legal action against us regarding your Contributions.</p>
<p><br></p>
<h1><u>MOBILE APPLICATION LICENSE</u></h1>
<h2>Use License</h2>
<p>If you access the Site via a mobile application, then we grant you a revocable, non-exclusive, non-transferable, limited right to install and use the mobile application on wireless electronic devices owned or controlled by you, and to access and use the mobile application on such devices strictly in accordance with the terms and conditions of this mobile application license contained in these Terms of Use. You shall not: (1) decompile, reverse engineer, disassemble, attempt to derive the source code of, or decrypt the application; (2) make any modification, adaptation, improvement, enhancement, translation, or derivative work from the application; (3) violate any applicable laws, rules, or regulations in connection with your access or use of the application; (4) remove, alter, or obscure any proprietary notice (including any notice of copyright or trademark) posted by us or the licensors of the application; (5) use the application for any revenue generating endeavor, commercial enterprise, or other purpose for which it is not designed or intended; (6) make the application available over a network or other environment permitting access or use by multiple devices or users at the same time; (7) use the application for creating a product, service, or software that is, directly or indirectly, competitive with or in any way a substitute for the application; (8) use the application to send automated queries to any website or to send any unsolicited commercial e-mail; or (9) use any proprietary information or any of our interfaces or our other intellectual property in the design, development, manufacture, licensing, or distribution of any applications, accessories, or devices for use with the application.</p>
<p><br></p>
<h2>Apple and Android Devices</h2>
<p>The following terms apply when you use a mobile application obtained from either the Apple Store or Google Play (each an &quot;App Distributor&quot;) to access the Site: (1) the license granted to you for our mobile application is limited to a non-transferable license to use the application on a device that utilizes the Apple iOS or Android operating systems, as applicable, and in accordance with the usage rules set forth in the applicable App Distributor’s terms of service; (2) we are responsible for providing any maintenance and support services with respect to the mobile application as specified in the terms and conditions of this mobile application license contained in these Terms of Use or as otherwise required under applicable law, and you acknowledge that each App Distributor has no obligation whatsoever to furnish any maintenance and support services with respect to the mobile application; (3) in the event of any failure of the mobile application to conform to any applicable warranty, you may notify the applicable App Distributor, and the App Distributor, in accordance with its terms and policies, may refund the purchase price, if any, paid for the mobile application, and to the maximum extent permitted by applicable law, the App Distributor will have no other warranty obligation whatsoever with respect to the mobile application; (4) you represent and warrant that (i) you are not located in a country that is subject to a U.S. government embargo, or that has been designated by the U.S. government as a &quot;terrorist supporting&quot; country and (ii) you are not listed on any U.S. government list of prohibited or restricted parties; (5) you must comply with applicable third-party terms of agreement when using the mobile application, e.g., if you have a VoIP application, then you must not be in violation of their wireless data service agreement when using the mobile application; and (6) you acknowledge and agree that the App Distributors are third-party beneficiaries of the terms and conditions in this mobile application license contained in these Terms of Use, and that each App Distributor will have the right (and will be deemed to have accepted the right) to enforce the terms and conditions in this mobile application license contained in these Terms of Use against you as a third-party beneficiary thereof.</p>
<p><br></p>
<h1><u>SUBMISSIONS</u></h1>
<p>You acknowledge and agree that any questions, comments, suggestions, ideas, feedback, or other information regarding the Site (&quot;Submissions&quot;) provided by you to us are non-confidential and shall become our sole property. We shall own exclusive rights, including all intellectual property rights, and shall be entitled to the unrestricted use and dissemination of these Submissions for any lawful purpose, commercial or otherwise, without acknowledgment or compensation to you. You hereby waive all moral rights to any such Submissions, and you hereby warrant that any such Submissions are original with you or that you have the right to submit such Submissions. You agree there shall be no recourse against us for any alleged or actual infringement or misappropriation of any proprietary right in your Submissions.</p>
<p><br></p><h1><u>U.S. GOVERNMENT RIGHTS</u></h1><p>Our services are &quot;commercial items&quot; as defined in Federal Acquisition Regulation (&quot;FAR&quot;) 2.101. If our services are acquired by or on behalf of any agency not within the Department of Defense (&quot;DOD&quot;), our services are subject to the terms of these Terms of Use in accordance with FAR 12.212 (for computer software) and FAR 12.211 (for technical data). If our services are acquired by or on behalf of any agency within the Department of Defense, our services are subject to the terms of these Terms of Use in accordance with Defense Federal Acquisition Regulation (&quot;DFARS&quot;) 227.7202‑3. In addition, DFARS 252.227‑7015 applies to technical data acquired by the DOD. This U.S. Government Rights clause is in lieu of, and supersedes, any other FAR, DFARS, or other clause or provision that addresses government rights in computer software or technical data under these Terms of Use.</p><p><br></p>
<h1><u>SITE MANAGEMENT</u></h1><p>We reserve the right, but not the obligation, to: (1) monitor the Site for violations of these Terms of Use; (2) take appropriate legal action against anyone who, in our sole discretion, violates the law or these Terms of Use, including without limitation, reporting such user to law enforcement authorities; (3) in our sole discretion and without limitation, refuse, restrict access to, limit the availability of, or disable (to the extent technologically feasible) any of your Contributions or any portion thereof; (4) in our sole discretion and without limitation, notice, or liability, to remove from the Site or otherwise disable all files and content that are excessive in size or are in any way burdensome to our systems; and (5) otherwise manage the Site in a manner designed to protect our rights and property and to facilitate the proper functioning of the Site.</p>";

		/// <summary>
		/// Full privacy policy as a verbatim HTML fragment. Its links use single-quoted attributes,
		/// so the verbatim string needs no doubled quotes for them. The text ends inside an open
		/// paragraph right after "contact us at ", so shown alone it stops mid-sentence with an
		/// unclosed &lt;p&gt;. PrivacyPolicyContactUs supplies the address link and the closing
		/// &lt;/p&gt;. The two form complete markup only when that string is appended directly
		/// after this one.
		/// </summary>
		public static string PrivacyPolicyHtml = @"<h1>Privacy Policy</h1>
<p>Last updated: April 14, 2021</p>
<p><br></p>
<p>This Privacy Policy describes Our policies and procedures on the collection, use and disclosure of Your information when You use the Service and tells You about Your privacy rights and how the law protects You.</p>
<p>We use Your Personal data to provide and improve the Service. By using the Service, You agree to the collection and use of information in accordance with this Privacy Policy.</p>
<p><br></p>
<h1>Interpretation and Definitions</h1>
<p><br></p>
<h2>Interpretation</h2>
<p><br></p>
<p>The words of which the initial letter is capitalized have meanings defined under the following conditions. The following definitions shall have the same meaning regardless of whether they appear in singular or in plural.</p>
<p><br></p>
<h2>Definitions</h2>
<p><br></p>
<p>For the purposes of this Privacy Policy:</p>
<p><br></p>
<ul>
<li>
<strong>Account</strong> means a unique account created for You to access our Service or parts of our Service.
</li>
<li>
<strong>Affiliate</strong> means an entity that controls, is controlled by or is under common control with a party, where &quot;control&quot; means ownership of 50% or more of the shares, equity interest or other securities entitled to vote for election of directors or other managing authority.
</li>
<li>
<strong>Application</strong> means the software program provided by the Company downloaded by You on any electronic device, named ElnoLin
</li>
<li>
<strong>Company</strong> (referred to as either &quot;the Company&quot;, &quot;We&quot;, &quot;Us&quot; or &quot;Our&quot; in this Agreement) refers to Bluefield Ventures, Inc., Maple Falls.
For the purpose of the GDPR, the Company is the Data Controller.
</li>
<li>
<strong>Country</strong> refers to: Illinois,  United States
</li>
<li>
<strong>Data Controller</strong>, for the purposes of the GDPR (General Data Protection Regulation), refers to the Company as the legal person which alone or jointly with others determines the purposes and means of the processing of Personal Data.
</li>
<li>
<strong>Device</strong> means any device that can access the Service such as a computer, a cellphone or a digital tablet.
</li>
<li>
<strong>Personal Data</strong> is any information that relates to an identified or identifiable individual.
For the purposes for GDPR, Personal Data means any information relating to You such as a name, an identification number, location data, online identifier or to one or more factors specific to the physical, physiological, genetic, mental, economic, cultural or social identity.
</li>
<li>
<strong>Service</strong> refers to the Application.
</li>
<li>
<strong>Service Provider</strong> means any natural or legal person who processes the data on behalf of the Company. It refers to third-party companies or individuals employed by the Company to facilitate the Service, to provide the Service on behalf of the Company, to perform services related to the Service or to assist the Company in analyzing how the Service is used.
For the purpose of the GDPR, Service Providers are considered Data Processors.
</li>
<li>
<strong>Third-party Social Media Service</strong> refers to any website or any social network website through which a User can log in or create an account to use the Service.
</li>
<li>
<strong>Usage Data</strong> refers to data collected automatically, either generated by the use of the Service or from the Service infrastructure itself (for example, the duration of a page visit).
</li>
<li>
<strong>You</strong> means the individual accessing or using the Service, or the company, or other legal entity on behalf of which such individual is accessing or using the Service, as applicable.
Under GDPR (General Data Protection Regulation), You can be referred to as the Data Subject or as the User as you are the individual using the Service.
</li>
</ul>
<p><br></p>
<h1>Collecting and Using Your Personal Data</h1>
<p><br></p>
<h2>Types of Data Collected</h2>
<p><br></p>
<h3>Personal Data</h3>
<p><br></p>
<p>While using Our Service, We may ask You to provide Us with certain personally identifiable information that can be used to contact or identify You. Personally identifiable information may include, but is not limited to:</p>
<ul>
<li>First Name</li>
<li>Last Name</li>
<li>AKA</li>
<li>DOB</li>
<li>Gender</li>
<li>Height</li>
<li>Weight</li>
<li>Email Address</li>
<li>Usage Data</li>
</ul>
<p><br></p>
<h3>Usage Data</h3>
<p><br></p>
<p>Usage Data is collected automatically when using the Service.</p>
<p>Usage Data may include information such as Your Device's Internet Protocol address (e.g. IP address), browser type, browser version, the pages of our Service that You visit, the time and date of Your visit, the time spent on those pages, unique device identifiers and other diagnostic data.</p>
<p>When You access the Service by or through a mobile device, We may collect certain information automatically, including, but not limited to, the type of mobile device You use, Your mobile device unique ID, the IP address of Your mobile device, Your mobile operating system, the type of mobile Internet browser You use, unique device identifiers and other diagnostic data.</p>
<p>We may also collect information that Your browser sends whenever You visit our Service or when You access the Service by or through a mobile device.</p>
<p><br></p>
<h3>Information Collected while Using the Application</h3>
<p><br></p>
<p>While using Our Application, in order to provide features of Our Application, We may collect, with Your prior permission:</p>
<ul>
<li>Pictures and other information from your Device's camera and photo library</li>
</ul>
<p>We use this information to provide features of Our Service, to improve and customize Our Service. The information may be uploaded to the Company's servers and/or a Service Provider's server or it may be simply stored on Your device.</p>
<p>You can enable or disable access to this information at any time, through Your Device settings.</p>
<p><br></p>
<h2>Use of Your Personal Data</h2>
<p><br></p>
<p>The Company may use Personal Data for the following purposes:</p>
<p><br></p>
<ul>
<li><strong>To provide and maintain our Service</strong>, including to monitor the usage of our Service.</li>
<li><strong>To manage Your Account:</strong> to manage Your registration as a user of the Service. The Personal Data You provide can give You access to different functionalities of the Service that are available to You as a registered user.</li>
<li><strong>For the performance of a contract:</strong> the development, compliance and undertaking of the purchase contract for the products, items or services You have purchased or of any other contract with Us through the Service.</li>
<li><strong>To contact You:</strong> To contact You by email, telephone calls, SMS, or other equivalent forms of electronic communication, such as a mobile application's push notifications regarding updates or informative communications related to the functionalities, products or contracted services, including the security updates, when necessary or reasonable for their implementation.</li>
<li><strong>To provide You</strong> with news, special offers and general information about other goods, services and events which we offer that are similar to those that you have already purchased or enquired about unless You have opted not to receive such information.</li>
<li><strong>To manage Your requests:</strong> To attend and manage Your requests to Us.</li>
<li><strong>For business transfers:</strong> We may use Your information to evaluate or conduct a merger, divestiture, restructuring, reorganization, dissolution, or other sale or transfer of some or all of Our assets, whether as a going concern or as part of bankruptcy, liquidation, or similar proceeding, in which Personal Data held by Us about our Service users is among the assets transferred.</li>
<li><strong>For other purposes</strong>: We may use Your information for other purposes, such as data analysis, identifying usage trends, determining the effectiveness of our promotional campaigns and to evaluate and improve our Service, products, services, marketing and your experience.</li>
</ul>
<p><br></p>
<p>We may share Your personal information in the following situations:</p>
<p><br></p>
<ul>
<li><strong>With Service Providers:</strong> We may share Your personal information with Service Providers to monitor and analyze the use of our Service, for payment processing,  to contact You.</li>
<li><strong>For business transfers:</strong> We may share or transfer Your personal information in connection with, or during negotiations of, any merger, sale of Company assets, financing, or acquisition of all or a portion of Our business to another company.</li>
<li><strong>With Affiliates:</strong> We may share Your information with Our affiliates, in which case we will require those affiliates to honor this Privacy Policy. Affiliates include Our parent company and any other subsidiaries, joint venture partners or other companies that We control or that are under common control with Us.</li>
<li><strong>With business partners:</strong> We may share Your information with Our business partners to offer You certain products, services or promotions.</li>
<li><strong>With other users:</strong> when You share personal information or otherwise interact in the public areas with other users, such information may be viewed by all users and may be publicly distributed outside. If You interact with other users or register through a Third-Party Social Media Service, Your contacts on the Third-Party Social Media Service may see Your name, profile, pictures and description of Your activity. Similarly, other users will be able to view descriptions of Your activity, communicate with You and view Your profile.</li>
<li><strong>With Your consent</strong>: We may disclose Your personal information for any other purpose with Your consent.</li>
</ul>
<p><br></p>
<h2>Retention of Your Personal Data</h2>
<p><br></p>
<p>The Company will retain Your Personal Data only for as long as is necessary for the purposes set out in this Privacy Policy. We will retain and use Your Personal Data to the extent necessary to comply with our legal obligations (for example, if we are required to retain your data to comply with applicable laws), resolve disputes, and enforce our legal agreements and policies.</p>
<p>The Company will also retain Usage Data for internal analysis purposes. Usage Data is generally retained for a shorter period of time, except when this data is used to strengthen the security or to improve the functionality of Our Service, or We are legally obligated to retain this data for longer time periods.</p>
<p><br></p>
<h2>Transfer of Your Personal Data</h2>
<p><br></p>
<p>Your information, including Personal Data, is processed at the Company's operating offices and in any other places where the parties involved in the processing are located. It means that this information may be transferred to â€” and maintained on â€” computers located outside of Your state, province, country or other governmental jurisdiction where the data protection laws may differ than those from Your jurisdiction.</p>
<p>Your consent to this Privacy Policy followed by Your submission of such information represents Your agreement to that transfer.</p>
<p>The Company will take all steps reasonably necessary to ensure that Your data is treated securely and in accordance with this Privacy Policy and no transfer of Your Personal Data will take place to an organization or a country unless there are adequate controls in place including the security of Your data and other personal information.</p>
<p><br></p>
<h2>Disclosure of Your Personal Data</h2>
<p><br></p>
<h3>Business Transactions</h3>
<p><br></p>
<p>If the Company is involved in a merger, acquisition or asset sale, Your Personal Data may be transferred. We will provide notice before Your Personal Data is transferred and becomes subject to a different Privacy Policy.</p>
<p><br></p>
<h3>Law enforcement</h3>
<p><br></p>
<p>Under certain circumstances, the Company may be required to disclose Your Personal Data if required to do so by law or in response to valid requests by public authorities (e.g. a court or a government agency).</p>
<p><br></p>
<h3>Other legal requirements</h3>
<p><br></p>
<p>The Company may disclose Your Personal Data in the good faith belief that such action is necessary to:</p>
<ul>
<li>Comply with a legal obligation</li>
<li>Protect and defend the rights or property of the Company</li>
<li>Prevent or investigate possible wrongdoing in connection with the Service</li>
<li>Protect the personal safety of Users of the Service or the public</li>
<li>Protect against legal liability</li>
</ul>
<p><br></p>
<h2>Security of Your Personal Data</h2>
<p><br></p>
<p>The security of Your Personal Data is important to Us, but remember that no method of transmission over the Internet, or method of electronic storage is 100% secure. While We strive to use commercially acceptable means to protect Your Personal Data, We cannot guarantee its absolute security.</p>
<p><br></p>
<h1>Detailed Information on the Processing of Your Personal Data</h1>
<p><br></p>
<p>The Service Providers We use may have access to Your Personal Data. These third-party vendors collect, store, use, process and transfer information about Your activity on Our Service in accordance with their Privacy Policies.</p>
<p><br></p>
<h2>Analytics</h2>
<p><br></p>
<p>We may use third-party Service providers to monitor and analyze the use of our Service.</p>
<p><br></p>
<ul>
<li><strong>Google Analytics</strong>
<p><br></p>
<p>Google Analytics is a web analytics service offered by Google that tracks and reports website traffic. Google uses the data collected to track and monitor the use of our Service. This data is shared with other Google services. Google may use the collected data to contextualize and personalize the ads of its own advertising network.</p>
<p>You may opt-out of certain Google Analytics features through your mobile device settings, such as your device advertising settings or by following the instructions provided by Google in their Privacy Policy: <a href='https://policies.google.com/privacy' rel='external nofollow noopener' target='_blank'>https://policies.google.com/privacy</a></p>
<p>For more information on the privacy practices of Google, please visit the Google Privacy &amp; Terms web page: <a href = 'https://policies.google.com/privacy' rel='external nofollow noopener' target='_blank'>https://policies.google.com/privacy</a></p>
</li>
</ul>
<p><br></p>
<h2>Payments</h2>
<p><br></p>
<p>We may provide paid products and/or services within the Service.In that case, we may use third-party services for payment processing(e.g.payment processors).</p>
<p>We will not store or collect Your payment card details.That information is provided directly to Our third-party payment processors whose use of Your personal information is governed by their Privacy Policy.These payment processors adhere to the standards set by PCI-DSS as managed by the PCI Security Standards Council, which is a joint effort of brands like Visa, Mastercard, American Express and Discover. PCI-DSS requirements help ensure the secure handling of payment information.</p>
<ul>
<p><br></p>
<li><strong>Stripe</strong>
<p><br></p>
<p>Their Privacy Policy can be viewed at<a href='https://stripe.com/us/privacy' rel='external nofollow noopener' target='_blank'> https://stripe.com/us/privacy</a></p>
</li>
</ul>
<p><br></p>
<h1>GDPR Privacy</h1>
<h2>Legal Basis for Processing Personal Data under GDPR</h2>
<p><br></p>
<p>We may process Personal Data under the following conditions:</p>
<p><br></p>
<ul>
<li><strong>Consent:</strong> You have given Your consent for processing Personal Data for one or more specific purposes.</li>
<li><strong>Performance of a contract:</strong> Provision of Personal Data is necessary for the performance of an agreement with You and/or for any pre-contractual obligations thereof.</li>
<li><strong>Legal obligations:</strong> Processing Personal Data is necessary for compliance with a legal obligation to which the Company is subject.</li>
<li><strong>Vital interests:</strong> Processing Personal Data is necessary in order to protect Your vital interests or of another natural person.</li>
<li><strong>Public interests:</strong> Processing Personal Data is related to a task that is carried out in the public interest or in the exercise of official authority vested in the Company.</li>
<li><strong>Legitimate interests:</strong> Processing Personal Data is necessary for the purposes of the legitimate interests pursued by the Company.</li>
</ul>
<p>In any case, the Company will gladly help to clarify the specific legal basis that applies to the processing, and in particular whether the provision of Personal Data is a statutory or contractual requirement, or a requirement necessary to enter into a contract.</p>
<p><br></p>
<h2>Your Rights under the GDPR</h2>
<p><br></p>
<p>The Company undertakes to respect the confidentiality of Your Personal Data and to guarantee You can exercise Your rights.</p>
<p>You have the right under this Privacy Policy, and by law if You are within the EU, to:</p>
<p><br></p>
<ul>
<li><strong>Request access to Your Personal Data.</strong> The right to access, update or delete the information We have on You.Whenever made possible, you can access, update or request deletion of Your Personal Data directly within Your account settings section. If you are unable to perform these actions yourself, please contact Us to assist You. This also enables You to receive a copy of the Personal Data We hold about You.</li>
<li><strong>Request correction of the Personal Data that We hold about You.</strong> You have the right to have any incomplete or inaccurate information We hold about You corrected.</li>
<li><strong>Object to processing of Your Personal Data.</strong> This right exists where We are relying on a legitimate interest as the legal basis for Our processing and there is something about Your particular situation, which makes You want to object to our processing of Your Personal Data on this ground.You also have the right to object where We are processing Your Personal Data for direct marketing purposes.</li>
<li><strong>Request erasure of Your Personal Data.</strong> You have the right to ask Us to delete or remove Personal Data when there is no good reason for Us to continue processing it.</li>
<li><strong>Request the transfer of Your Personal Data.</strong> We will provide to You, or to a third-party You have chosen, Your Personal Data in a structured, commonly used, machine-readable format. Please note that this right only applies to automated information which You initially provided consent for Us to use or where We used the information to perform a contract with You.</li>
<li><strong>Withdraw Your consent.</strong> You have the right to withdraw Your consent on using your Personal Data.If You withdraw Your consent, We may not be able to provide You with access to certain specific functionalities of the Service.</li>
</ul>
<p><br></p>
<h2>Exercising of Your GDPR Data Protection Rights</h2>
<p><br></p>
<p>You may exercise Your rights of access, rectification, cancellation and opposition by contacting Us. Please note that we may ask You to verify Your identity before responding to such requests. If You make a request, We will try our best to respond to You as soon as possible.</p>
<p>You have the right to complain to a Data Protection Authority about Our collection and use of Your Personal Data. For more information, if You are in the European Economic Area (EEA), please contact Your local data protection authority in the EEA.</p>
<p><br></p>
<h1>Children's Privacy</h1>
<p><br></p>
<p>The Service may contain content appropriate for children under the age of 13. As a parent, you should know that through the Service children under the age of 13 may participate in activities that involve the collection or use of personal information. We use reasonable efforts to ensure that before we collect any personal information from a child, the child's parent receives notice of and consents to our personal information practices.</p>
<p>We also may limit how We collect, use, and store some of the information of Users between 13 and 18 years old. In some cases, this means We will be unable to provide certain functionality of the Service to these Users.If We need to rely on consent as a legal basis for processing Your information and Your country requires consent from a parent, We may require Your parent's consent before We collect and use that information.</p>
<p>We may ask a User to verify its date of birth before collecting any personal information from them. If the User is under the age of 13, the Service will be either blocked or redirected to a parental consent process.</p>
<p><br></p>
<h2>Information Collected from Children Under the Age of 13</h2>
<p><br></p>
<p>The Company may collect and store persistent identifiers such as cookies or IP addresses from Children without parental consent for the purpose of supporting the internal operation of the Service.</p>
<p>We may collect and store other personal information about children if this information is submitted by a child with prior parent consent or by the parent or guardian of the child.</p>
<p>The Company may collect and store the following types of personal information about a child when submitted by a child with prior parental consent or by the parent or guardian of the child:</p>
<ul>
<li>First and/or last name</li>
<li>Date of birth</li>
<li>Gender</li>
<li>Grade level</li>
<li>Email address</li>
<li>Telephone number</li>
<li>Parent's or guardian's name</li>
<li>Parent's or guardian's email address</li>
</ul>
<p>For further details on the information We might collect, You can refer to the &quot; Types of Data Collected&quot; section of this Privacy Policy. We follow our standard Privacy Policy for the disclosure of personal information collected from and about children.</p>
<p><br></p>
<h2>Parental Access</h2>
<p><br></p>
<p>A parent who has already given the Company permission to collect and use his child personal information can, at any time:</p>
<ul>
<li>Review, correct or delete the child's personal information</li>
<li>Discontinue further collection or use of the child's personal information</li>
</ul>
<p>To make such a request, You can write to Us using the contact information provided in this Privacy Policy.</p>
<p><br></p>
<h1>Links to Other Websites</h1>
<p><br></p>
<p>Our Service may contain links to other websites that are not operated by Us. If You click on a third party link, You will be directed to that third party's site. We strongly advise You to review the Privacy Policy of every site You visit.</p>
<p>We have no control over and assume no responsibility for the content, privacy policies or practices of any third party sites or services.</p>
<p><br></p>
<h1>Changes to this Privacy Policy</h1>
<p><br></p>
<p>We may update Our Privacy Policy from time to time. We will notify You of any changes by posting the new Privacy Policy on this page.</p>
<p>We will let You know via email and/or a prominent notice on Our Service, prior to the change becoming effective and update the &quot;Last updated&quot; date at the top of this Privacy Policy.</p>
<p>You are advised to review this Privacy Policy periodically for any changes. Changes to this Privacy Policy are effective when they are posted on this page.</p>
<p><br></p>
<h1>Contact Us</h1>
<p><br></p>
<p>If you have any questions about this Privacy Policy, You can contact us at ";
		/// <summary>
		/// End piece for PrivacyPolicyHtml: a mailto link followed by the &lt;/p&gt; that closes
		/// the paragraph the policy leaves open. It is a regular string with single-quoted
		/// attributes, so it needs no escaping. The same contact address also appears as plain text
		/// inside TermsHtml2, HIPAAHtml and HipaaContactUs. Changing it means editing each of those
		/// literals separately.
		/// </summary>
		public static string PrivacyPolicyContactUs = "<a href = 'mailto:contact@oit-tracker.example' rel= 'external nofollow noopener' target= '_blank' >contact@oit-tracker.example</a></p>";

		/// <summary>
		/// Health-privacy notice as a regular, non-verbatim string. Its line breaks are written as
		/// explicit \r\n escapes, and the whole document sits on one source line. Like the privacy
		/// policy, it ends mid-sentence inside an open paragraph after "write to us at ", and
		/// HipaaContactUs completes it. The contact address also appears twice as plain text in the
		/// body, where it is not a link.
		/// </summary>
		public static string HIPAAHtml = "<h1><u>HIPAA COMPLIANCE AGREEMENT</u></h1>\r\n<p>The Health Insurance Portability and Accountability Act of 1996 (HIPAA) is a federal law that required the creation of national standards to protect sensitive patient health information from being disclosed without the patient's consent or knowledge. The US Department of Health and Human Services (HHS) issued the HIPAA Privacy Rule to implement the requirements of HIPAA. The HIPAA Security Rule protects a subset of information covered by the Privacy Rule.</p>\r\n<p>The Privacy Rule standards address the use and disclosure of individuals' health information (known as &quot;protected health information&quot;) by entities subject to the Privacy Rule. The Privacy Rule also contains standards for individuals' rights to understand and control how their health information is used. A major goal of the Privacy Rule is to ensure that individuals' health information is properly protected while allowing the flow of health information needed to provide and promote high-quality health care and to protect the public's health and well-being. The Privacy Rule strikes a balance that permits important uses of information while protecting the privacy of people who seek care and healing.</p>\r\n<p><br></p>\r\n<h1><u>INTRODUCTION</u></h1>\r\n<p>This notice is required by law to inform you of how the Bluefield Ventures Inc.'s ElnoLin App (&quot;FAF App&quot;) protects the confidentiality of your health care information in our possession. Protected Health Information (PHI) is defined as individually identifiable information regarding a patient's health care history, mental or physical condition, or treatment. Some examples of PHI include your name, address, telephone and/or fax number, electronic mail address, social security number or other identification numbers, date of birth, date of treatment, treatment records, enrollment, and claims records. The FAF App receives, uses, your PHI to administer your treatment plan or as or required by law. Any other disclosure of your PHI without your authorization is prohibited.</p>\r\n<p>This notice also discusses the uses and disclosures we will make of your PHI. We must comply with the provisions of this notice as currently in effect, although we reserve the right to change the terms of this notice from time to time and to make the revised notice effective for all PHI we maintain.</p>\r\n<p><br></p>\r\n<h1><u>DATA USE & DISCLOSURES</u></h1>\r\n<p>We can use or disclose your PHI for purposes of treatment and healthcare operations. We have provided a description of uses and disclosures. However, not every particular use or disclosure will be listed.</p><ul><li>We may contact you to provide appointment reminders for treatment or medical care.</li><li>We may contact you to tell you about or recommend possible treatment alternatives or other health-related benefits and services that may be of interest to you.</li><li>We may disclose to your family or friends or any other individual identified by you to the extent directly related to such person's involvement in your care or the payment for your care. We may use or disclose your PHI to notify or assist in the notification of, a family member, a personal representative, or another person responsible for your care, of your location, general condition. If you are able, we will give you an opportunity to object to these disclosures, and we will not make these disclosures if you object. If you are not able, we will determine whether a disclosure to your family or friends is in your best interest, taking into account the circumstances and based upon our professional judgment.</li><li>We may use or disclose your PHI for research purposes, subject to the requirements of applicable law. For example, a research project may involve comparisons of the health and recovery of all patients who received a particular medication. All research projects are subject to a special approval process that balances research needs with a patient's need for privacy. When required, we will obtain a written authorization from you prior to using your health information for research.</li><li>We will use or disclose PHI about you when required to do so by applicable law.</li></ul><p><br></p>\r\n<h1><u>Your rights</u></h1>\r\n<p>You have the right to request restrictions on our uses and disclosures of PHI for treatment, and health care operations. However, we are not required to agree to your request. We are, however, required to comply with your request if it relates to a disclosure to your health plan regarding health care items or services for which you have paid the bill in full. To request a restriction, you may make your request in writing to contact@oit-tracker.example.</p>\r\n<p>You have the right to inspect or obtain a copy of the PHI contained in our Database records, except:</p><ul><li>for information compiled in reasonable anticipation of, or for use in, a civil, criminal, or administrative action or proceeding</li><li>for PHI involving laboratory tests when your access is restricted by law</li><li>if we obtained or created PHI as part of a research study, your access to the PHI may be restricted for as long as the research is in progress, provided that you agreed to the temporary denial of access when consenting to participate in the research</li><li>for PHI contained in records kept by a federal agency or contractor when your access is restricted by law</li></ul><p>In order to inspect or obtain a copy of your PHI, you may submit your request in writing to contact@oit-tracker.example. If you request a copy, we may charge you a fee for the costs associated with your request.</p>\r\n<p>We may also deny a request for access to PHI under certain circumstances if there is a potential for harm to yourself or others. If we deny a request for access for this purpose, you have the right to have our denial reviewed in accordance with the requirements of applicable law.</p>\r\n<p>You have the right to receive a notification, in the event there is a breach of your unsecured PHI, which requires notification under the Privacy Rule.</p>\r\n<p><br></p>\r\n<h1><u>Complaints</u></h1>\r\n<p>If you believe that your privacy rights have been violated, you should immediately contact us. You also may file a complaint with the Secretary of the U. S. Department of Health and Human Services.</p>\r\n<p><br></p>\r\n<h1><u>Contact person</u></h1><p>If you have any questions or would like further information about this notice, please write to us at ";
		/// <summary>
		/// End piece for HIPAAHtml: the mailto link, then closing tags that end the paragraph left
		/// open at the end of that notice. It belongs directly after HIPAAHtml and has no meaning
		/// on its own. Its attributes are single-quoted, so the regular string needs no escaped
		/// double quotes.
		/// </summary>
		public static string HipaaContactUs = "<a href = 'mailto:contact@oit-tracker.example' style='font-size: ' rel= 'external nofollow noopener' target= '_blank' >contact@oit-tracker.example</a></li></ul></p>";

		/// <summary>
		/// Citation list laid out for Android; GetReferenceString returns it on that platform. Each
		/// paragraph carries its own inline font-size, each link is colored gray, and &lt;br /&gt;
		/// elements separate the entries. The \r\n escapes and the spaces after them are source
		/// formatting only, which HTML collapses to single spaces. The &amp;ccedil; entity spells
		/// an accented letter so the literal stays ASCII there. This field and ReferencesHtmlIos
		/// hold the same five citations, so they must be kept in step by hand.
		/// </summary>
		public static string ReferencesHtmlAndroid = "<meta charset=\\\"UTF-16\\\">\r\n            <h2 style='font-size: 16px'>Citations for ElnoLin Mobile App</h2>\r\n            <p style='font-size: 12px;'>Wang J, Sicherer SH; SECTION ON ALLERGY AND IMMUNOLOGY. Guidance on Completing a Written Allergy and Anaphylaxis Emergency Plan. Pediatrics. 2017 Mar;139(3):e20164005. doi: <a style='color: gray;' href = 'https://doi.org/10.1542/peds.2016-4005' target = '_blank'>https://doi.org/10.1542/peds.2016-4005</a>. Epub 2017 Feb 13. PMID: 28193793.</p>\r\n            <br />\r\n            <p style='font-size: 12px'>Wasserman RL, Factor J, Windom HH, Abrams EM, Begin P, Chan ES, Greenhawt M, Hare N, Mack DP, Mansfield L, Ben-Shoshan M, Stukus DR, Leek TV, Shaker M. An Approach to the Office-Based Practice of Food Oral Immunotherapy. J Allergy Clin Immunol Pract. 2021 May;9(5):1826-1838.e8. doi: <a style='color: gray;' href = 'https://doi.org/10.1016/j.jaip.2021.02.046' target = '_blank'>https://doi.org/10.1016/j.jaip.2021.02.046</a>. Epub 2021 Mar 5. PMID: 33684637.</p>\r\n            <br />\r\n            <p style='font-size: 12px'>Jones SM, Kim EH, Nadeau KC, Nowak-Wegrzyn A, Wood RA, Sampson HA, Scurlock AM, Chinthrajah S, Wang J, Pesek RD, Sindher SB, Kulis M, Johnson J, Spain K, Babineau DC, Chin H, Laurienzo-Panza J, Yan R, Larson D, Qin T, Whitehouse D, Sever ML, Sanda S, Plaut M, Wheatley LM, Burks AW; Immune Tolerance Network. Efficacy and safety of oral immunotherapy in children aged 1-3 years with peanut allergy (the Immune Tolerance Network IMPACT trial): a randomised placebo-controlled study. Lancet. 2022 Jan 22;399(10322):359-371. doi: <a style='color: gray;' href = 'https://doi.org/10.1016/S0140-6736(21)02390-4' target = 'blank'>https://doi.org/10.1016/S0140-6736(21)02390-4</a>. PMID: 35065784; PMCID: PMC9119642.</p>\r\n            <br />\r\n            <p style='font-size: 12px'>Graham, Fran&ccedil;ois. Variations in protocol development during oral immunotherapy. Journal of Food Allergy (USA), Volume 4, Number 2, July 2022, pp. 86-97(12). doi: <a style='color: gray;' href = 'https://doi.org/10.2500/jfa.2022.4.220002' target = '_blank'>https://doi.org/10.2500/jfa.2022.4.220002</a></p>\r\n            <br />\r\n            <p style='font-size: 12px'>Fitzhugh, David J. Risk factors for reactions and adverse effects during oral immunotherapy. Journal of Food Allergy (USA), Volume 4, Number 2, July 2022, pp. 60-64(5). doi: <a style='color: gray;' href = 'https://doi.org/10.2500/jfa.2022.4.220028' target = '_blank'>https://doi.org/10.2500/jfa.2022.4.220028</a></p>";
		/// <summary>
		/// Version of the same citation list returned on iOS and on every other platform that is
		/// not Android. It has the same heading, entries and links, but no inline sizes, colors or
		/// &lt;br /&gt; separators, so spacing and text size come from the viewer's default styles.
		/// Adding or correcting a citation means editing both this field and ReferencesHtmlAndroid,
		/// because GetReferenceString returns whichever one matches the platform.
		/// </summary>
		public static string ReferencesHtmlIos = "<meta charset=\\\"UTF-16\\\">\r\n            <h2>Citations for ElnoLin Mobile App</h2>\r\n            <p>Wang J, Sicherer SH; SECTION ON ALLERGY AND IMMUNOLOGY. Guidance on Completing a Written Allergy and Anaphylaxis Emergency Plan. Pediatrics. 2017 Mar;139(3):e20164005. doi: <a href = 'https://doi.org/10.1542/peds.2016-4005' target = '_blank'>https://doi.org/10.1542/peds.2016-4005</a>. Epub 2017 Feb 13. PMID: 28193793.</p>\r\n            <p>Wasserman RL, Factor J, Windom HH, Abrams EM, Begin P, Chan ES, Greenhawt M, Hare N, Mack DP, Mansfield L, Ben-Shoshan M, Stukus DR, Leek TV, Shaker M. An Approach to the Office-Based Practice of Food Oral Immunotherapy. J Allergy Clin Immunol Pract. 2021 May;9(5):1826-1838.e8. doi: <a href = 'https://doi.org/10.1016/j.jaip.2021.02.046' target = '_blank'>https://doi.org/10.1016/j.jaip.2021.02.046</a>. Epub 2021 Mar 5. PMID: 33684637.</p>\r\n            <p>Jones SM, Kim EH, Nadeau KC, Nowak-Wegrzyn A, Wood RA, Sampson HA, Scurlock AM, Chinthrajah S, Wang J, Pesek RD, Sindher SB, Kulis M, Johnson J, Spain K, Babineau DC, Chin H, Laurienzo-Panza J, Yan R, Larson D, Qin T, Whitehouse D, Sever ML, Sanda S, Plaut M, Wheatley LM, Burks AW; Immune Tolerance Network. Efficacy and safety of oral immunotherapy in children aged 1-3 years with peanut allergy (the Immune Tolerance Network IMPACT trial): a randomised placebo-controlled study. Lancet. 2022 Jan 22;399(10322):359-371. doi: <a href = 'https://doi.org/10.1016/S0140-6736(21)02390-4' target = 'blank'>https://doi.org/10.1016/S0140-6736(21)02390-4</a>. PMID: 35065784; PMCID: PMC9119642.</p>\r\n            <p>Graham, Fran&ccedil;ois. Variations in protocol development during oral immunotherapy. Journal of Food Allergy (USA), Volume 4, Number 2, July 2022, pp. 86-97(12). doi: <a href = 'https://doi.org/10.2500/jfa.2022.4.220002' target = '_blank'>https://doi.org/10.2500/jfa.2022.4.220002</a></p>\r\n            <p>Fitzhugh, David J. Risk factors for reactions and adverse effects during oral immunotherapy. Journal of Food Allergy (USA), Volume 4, Number 2, July 2022, pp. 60-64(5). doi: <a href = 'https://doi.org/10.2500/jfa.2022.4.220028' target = '_blank'>https://doi.org/10.2500/jfa.2022.4.220028</a></p>";
	}
}
