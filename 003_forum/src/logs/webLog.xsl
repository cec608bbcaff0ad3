<?xml version="1.0" encoding="utf-8"?>
<!-- The web log as a plain table: one row for each log entry, a column for each of its fields. -->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
	<xsl:output method="html" omit-xml-declaration="yes" />
	<xsl:template match="/">
		<table class="forumGrid" cellspacing="0" cellpadding="4" width="100%" border="0">
			<tr class="forumGridHeader">
				<td>Type</td><td>Time</td><td>Message</td><td>Source</td><td>Method</td><td>Exception</td><td>Stack Trace</td>
			</tr>
			<xsl:for-each select="//log_entry">
				<tr class="forumGridItem" valign="top">
					<td><xsl:value-of select="type" /></td>
					<td><xsl:value-of select="time" /></td>
					<td><xsl:value-of select="message" /></td>
					<td><xsl:value-of select="source" /></td>
					<td><xsl:value-of select="method" /></td>
					<td><xsl:value-of select="exception_type" /></td>
					<td><pre><xsl:value-of select="stack_trace" /></pre></td>
				</tr>
			</xsl:for-each>
		</table>
	</xsl:template>
</xsl:stylesheet>
